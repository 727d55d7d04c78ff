/*
 * Fetches the user's permissions for one tenant from a route built from the tenant key and passes
 * the server's JSON Result through. PermissionsService sends this request through the mediator and
 * caches the payload only when the result is not an error. Failures are logged and returned as an
 * error Result.
 */
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Permissions;
using MediatR;
using System.Net.Http.Json;

namespace ClaimsManagement.Client.Features.Permissions;

public class GetUserPermissionsForTenantRequestHandler(HttpClient httpClient, ILogger<GetUserPermissionsForTenantRequestHandler> logger)
    : IRequestHandler<GetUserPermissionsForTenantRequest, Result<UserPermissions>>
{
    private readonly HttpClient _httpClient = httpClient;
    private readonly ILogger<GetUserPermissionsForTenantRequestHandler> _logger = logger;

    public async Task<Result<UserPermissions>> Handle(GetUserPermissionsForTenantRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var route = GetUserPermissionsForTenantRequest.GetRoute(request.TenantKey);
            return await _httpClient.GetFromJsonAsync<Result<UserPermissions>>(route, cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error dispatching GetUserPermissionsForTenantRequest");
            return Result<UserPermissions>.Error();
        }
    }
}
