using MediatR;

namespace ClaimsManagement.Shared.Features.Permissions;

/// <summary>
/// Represents a request to get the permissions of the current users, that is holding the UserType of Collaborator.
/// </summary>
public record GetUserPermissionsForTenantRequest(Guid TenantKey) : IRequest<Result<UserPermissions>>
{
    /// <summary>
    /// Keep "{tenantKey}" in step with RouteTemplateParameter, because GetRoute substitutes by
    /// plain text match.
    /// </summary>
    public const string RouteTemplate = "api/permissions-service/user-permissions/{tenantKey}";

    private const string RouteTemplateParameter = "{tenantKey}";

    public static string GetRoute(Guid tenantKey)
    {
        return RouteTemplate.Replace(RouteTemplateParameter, tenantKey.ToString());
    }
}
