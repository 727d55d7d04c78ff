/*
 * A MediatR request carrying a permission group and its id, answered with a Result<bool>; GetRoute
 * builds the endpoint path for a given id.
 */
using ClaimsManagement.Shared.Features.PermissionGroups.ManagePermissionGroup;
using MediatR;

namespace ClaimsManagement.Shared.Features.PermissionGroups.ManagePermissionGroup;

public record CheckDuplicatePermissionGroupNamesOnUpdateRequest(PermissionGroup PermissionGroup, Guid PermissionGroupId) : IRequest<Result<bool>>
{
    public const string RouteTemplate = "api/permission-group/check-duplicate-names-on-update/{permissionGroupId}";
    private const string RouteTemplateParameter = "{permissionGroupId}";

    public static string GetRoute(string permissionGroupId)
    {
        // Replace swaps every placeholder occurrence, so GetRoute("42") gives
        // ".../check-duplicate-names-on-update/42"; the id goes in unencoded.
        return RouteTemplate.Replace(RouteTemplateParameter, permissionGroupId);
    }
}
