/*
 * Posts the dismiss-notifications request as JSON to the server's dismiss endpoint and reduces the
 * outcome to a Result. A non-success status code gives an error. So does any thrown exception,
 * which is also logged. Each call creates a new DI scope to resolve the HttpClient.
 */
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Infrastructure.Notifications;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using System.Net.Http.Json;

namespace ClaimsManagement.Client.Features.Layout.Notifications;

public class DismissNotificationsHandler : IRequestHandler<DismissNotificationsRequest, Result>
{
    private readonly ILogger<DismissNotificationsRequest> _logger;
    private readonly IServiceScopeFactory _scopeFactory;

    public DismissNotificationsHandler(ILogger<DismissNotificationsRequest> logger, IServiceScopeFactory scopeFactory)
    {
        _logger = logger;
        _scopeFactory = scopeFactory;
    }

    public async Task<Result> Handle(DismissNotificationsRequest request, CancellationToken cancellationToken)
    {
        try
        {
            using var scope = _scopeFactory.CreateScope();
            var httpClient = scope.ServiceProvider.GetRequiredService<HttpClient>();
            var result = await httpClient.PostAsJsonAsync("api/notifications/dismiss", request, cancellationToken);
            // Only the status code decides the outcome; any response body is never read.
            return result.IsSuccessStatusCode
                ? Result.Success()
                : Result.Error();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error dispatching DismissNotificationsRequest");
            return Result.Error();
        }
    }
}
