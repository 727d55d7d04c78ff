using MediatR;

namespace ClaimsManagement.Shared.Features.Permissions;

/// <summary>
/// Request object for getting collaborator permissions by holding a role for all trading partners.
/// </summary>
public record GetCollaboratorPermissionsForAllTradingPartnersRequest(Guid TenantKey) : IRequest<Result<IDictionary<Guid, CollaboratorPermissionType>>>
{
    /// <summary>
    /// The route's placeholder text has to match RouteTemplateParameter exactly, or GetRoute
    /// returns the template with the placeholder still in it.
    /// </summary>
    public const string RouteTemplate = "api/permissions-service/collaborator-permissions-for-tenant/{tenantKey}";

    private const string RouteTemplateParameter = "{tenantKey}";

    public static string GetRoute(Guid tenantKey)
    {
        // A Guid prints in lowercase "D" format, so it needs no URL encoding.
        return RouteTemplate.Replace(RouteTemplateParameter, tenantKey.ToString());
    }
}
