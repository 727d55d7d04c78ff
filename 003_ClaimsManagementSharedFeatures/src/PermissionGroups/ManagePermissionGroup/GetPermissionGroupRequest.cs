/*
 * A MediatR request for one permission group by id, answered with a Result wrapping the nested
 * PermissionGroup record. That record holds the group's name, permission type, trading partner and
 * user ids, category names, access-to-all flags and claim or settlement scope flags; GetRoute
 * fills the id into the route template.
 */
using ClaimsManagement.Shared.Features.Permissions;
using MediatR;

namespace ClaimsManagement.Shared.Features.PermissionGroups.ManagePermissionGroup;

public record GetPermissionGroupRequest(Guid PermissionGroupId) : IRequest<Result<GetPermissionGroupRequest.PermissionGroup>>
{
    public const string RouteTemplate = "api/permission-group/{permissionGroupId}";
    private const string RouteTemplateParameter = "{permissionGroupId}";

    public static string GetRoute(string permissionGroupId)
    {
        return RouteTemplate.Replace(RouteTemplateParameter, permissionGroupId);
    }

    /// <summary>
    /// Inside this request the name PermissionGroup resolves to this nested record before any
    /// namespace-level type of that name.
    /// </summary>
    public record PermissionGroup(
        Guid Id, 
        string Name, 
        bool HasAccessToAllTradingPartners, 
        PermissionType PermissionType, 
        IEnumerable<Guid> TradingPartners, 
        IEnumerable<Guid> Users, 
        IEnumerable<string> Categories, 
        bool HasAccessToAllCategories, 
        bool AppliesToClaims, 
        bool AppliesToSettlements, 
        bool IncludeUncategorisedAgreements
    );
}
