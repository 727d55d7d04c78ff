/*
 * MediatR request to save an edited permission group, answered with a Result holding a Guid.
 * GetRoute fills the id placeholder, so "42" gives api/permission-group/42.
 */
using MediatR;

namespace ClaimsManagement.Shared.Features.PermissionGroups.ManagePermissionGroup;

public record SavePermissionGroupRequest(PermissionGroup PermissionGroup, Guid PermissionGroupId) : IRequest<Result<Guid>>
{
    public const string RouteTemplate = "api/permission-group/{permissionGroupId}";
    private const string RouteTemplateParameter = "{permissionGroupId}";
    public static string GetRoute(string permissionGroupId) => RouteTemplate.Replace(RouteTemplateParameter, permissionGroupId);
}
