using MediatR;

namespace ClaimsManagement.Shared.Features.Permissions;

/// <summary>
/// Request to get the UserType of the calling user.
/// </summary>
public record GetUserTypeRequest(Guid TenantKey) : IRequest<Result<UserType>>
{
    /// <summary>
    /// Renaming the placeholder here without updating RouteTemplateParameter leaves "{tenantKey}"
    /// unreplaced in built routes.
    /// </summary>
    public const string RouteTemplate = "api/permissions-service/user-type/{tenantKey}";

    private const string RouteTemplateParameter = "{tenantKey}";

    public static string GetRoute(Guid tenantKey)
    {
        return RouteTemplate.Replace(RouteTemplateParameter, tenantKey.ToString());
    }
}
