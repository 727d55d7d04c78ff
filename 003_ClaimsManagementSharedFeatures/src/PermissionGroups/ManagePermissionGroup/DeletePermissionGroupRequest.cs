/*
 * A MediatR request naming a permission group by id, answered with a plain Result; GetRoute fills
 * the id into the route template.
 */
using MediatR;

namespace ClaimsManagement.Shared.Features.PermissionGroups.ManagePermissionGroup;

public record DeletePermissionGroupRequest(Guid PermissionGroupId) : IRequest<Result>
{
    /// <summary>
    /// Same path string as GetPermissionGroupRequest.RouteTemplate.
    /// </summary>
    public const string RouteTemplate = "api/permission-group/{permissionGroupId}";
    private const string RouteTemplateParameter = "{permissionGroupId}";

    public static string GetRoute(string permissionGroupId)
    {
        return RouteTemplate.Replace(RouteTemplateParameter, permissionGroupId);
    }
}
