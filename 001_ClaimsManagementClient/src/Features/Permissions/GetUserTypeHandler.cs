/*
 * Fetches the user type for a tenant from a route built from the request's tenant key and returns
 * the server's JSON Result unchanged. Any exception is logged and replaced by an error Result, so
 * the mediator caller gets a value instead of a throw.
 */
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Permissions;
using MediatR;
using System.Net.Http.Json;

namespace ClaimsManagement.Client.Features.Permissions;

public class GetUserTypeHandler(HttpClient httpClient, ILogger<GetUserTypeHandler> logger)
    : IRequestHandler<GetUserTypeRequest, Result<UserType>>
{
    private readonly HttpClient _httpClient = httpClient;
    private readonly ILogger<GetUserTypeHandler> _logger = logger;

    public async Task<Result<UserType>> Handle(GetUserTypeRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var route = GetUserTypeRequest.GetRoute(request.TenantKey);
            return await _httpClient.GetFromJsonAsync<Result<UserType>>(route, cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error dispatching GetUserTypeRequest");
            return Result<UserType>.Error();
        }
    }
}
