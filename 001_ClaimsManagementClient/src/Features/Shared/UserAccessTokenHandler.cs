/*
 * MediatR handler that asks the server for the current user's access token and returns it as a
 * string result. It resolves an HttpClient from a new service scope on each call and treats a
 * non-success status as an error. It logs any exception before returning an error result.
 */
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Shared;
using MediatR;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;

namespace ClaimsManagement.Client.Features.Shared;

public class UserAccessTokenHandler : IRequestHandler<UserAccessTokenRequest, Result<string>>
{
    private readonly ILogger<UserAccessTokenHandler> _logger;
    private readonly IServiceScopeFactory _scopeFactory;

    public UserAccessTokenHandler(IServiceScopeFactory scopeFactory, ILogger<UserAccessTokenHandler> logger)
    {
        _scopeFactory = scopeFactory;
        _logger = logger;
    }

    public async Task<Result<string>> Handle(UserAccessTokenRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // The scope and the services it created are disposed when the try block ends.
            using var scope = _scopeFactory.CreateScope();
            var client = scope.ServiceProvider.GetRequiredService<HttpClient>();
            var httpResponse = await client.GetAsync("api/user-access-token", cancellationToken);
            if (!httpResponse.IsSuccessStatusCode) return Result<string>.Error();
            var response = await httpResponse.Content.ReadFromJsonAsync<Result<string>>(cancellationToken);
            // Only the payload is copied into a new success result.
            return Result<string>.Success(response.Payload);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"Error dispatching UserAccessTokenRequest.");
        }

        return Result<string>.Error();
    }
}
