/*
 * Fetches the collaborator permissions a tenant has across all trading partners. It builds the
 * route from the request's tenant key, reads the server's Result as JSON and returns it unchanged.
 * The payload maps each Guid key to a CollaboratorPermissionType. Exceptions are logged and become
 * an error Result, so the mediator caller gets a value instead of a throw.
 */
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Permissions;
using MediatR;
using System.Net.Http.Json;

namespace ClaimsManagement.Client.Features.Permissions;

public class GetCollaboratorPermissionsForAllTradingPartnersHandler(HttpClient httpClient, ILogger<GetCollaboratorPermissionsForAllTradingPartnersHandler> logger)
    : IRequestHandler<GetCollaboratorPermissionsForAllTradingPartnersRequest, Result<IDictionary<Guid, CollaboratorPermissionType>>>
{
    private readonly HttpClient _httpClient = httpClient;
    private readonly ILogger<GetCollaboratorPermissionsForAllTradingPartnersHandler> _logger = logger;

    public async Task<Result<IDictionary<Guid, CollaboratorPermissionType>>> Handle(GetCollaboratorPermissionsForAllTradingPartnersRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var route = GetCollaboratorPermissionsForAllTradingPartnersRequest.GetRoute(request.TenantKey);
            return await _httpClient.GetFromJsonAsync<Result<IDictionary<Guid, CollaboratorPermissionType>>>(route, cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error dispatching GetUserPermissionsForTradingPartnerRequest");
            return Result<IDictionary<Guid, CollaboratorPermissionType>>.Error();
        }
    }
}
