// Stands in for the backend's permission-groups API: the tenant's groups (list, pickers, name checks, create, get, save, delete) that PermissionRules reads.
using ClaimsManagement.Server.Endpoints.Shared;
using ClaimsManagement.Server.Store;
using ClaimsManagement.Shared.Features.PermissionGroups.CreatePermissionGroup;
using ClaimsManagement.Shared.Features.PermissionGroups.ManagePermissionGroup;
using ClaimsManagement.Shared.Features.PermissionGroups.Shared;
using ClaimsManagement.Shared.Features.PermissionGroupsListing;
using ClaimsManagement.Shared.Features.Permissions;
using GroupToCreate = ClaimsManagement.Shared.Features.PermissionGroups.CreatePermissionGroup.PermissionGroup;
using GroupToSave = ClaimsManagement.Shared.Features.PermissionGroups.ManagePermissionGroup.PermissionGroup;

namespace ClaimsManagement.Server.Endpoints;

/// <summary>
/// Admin pages: only TenantAdmin / PlatformAdmin (403 otherwise). Names are unique per tenant
/// (trimmed, ignoring case; 409 on create/save). A group stores what the page sends: "all
/// partners, and future ones" = HasAccessToAllTradingPartners with no ids; "all partners, not
/// future" = the flag off and every partner's id, so later partners are not covered. Users and
/// partners not in the tenant are dropped. PermissionRules reads the stored groups on every call,
/// so a member's permissions change with the next request.
/// </summary>
public static class PermissionGroupsEndpoints
{
    public static RouteGroupBuilder MapPermissionGroupsEndpoints(this RouteGroupBuilder api)
    {
        var admin = api.MapGroup("").RequireTenant().AddEndpointFilter(async (context, next) =>
        {
            var caller = ApiContext.FromHttp(context.HttpContext)!;
            var store = context.HttpContext.RequestServices.GetRequiredService<InMemoryStore>();
            return store.Read(data => data.UserTypeIn(caller.UserKey, caller.Tenant))?.IsAdmin() == true
                ? await next(context)
                : Results.StatusCode(StatusCodes.Status403Forbidden);
        });

        admin.MapGet(Route(GetPermissionGroupsRequest.RouteTemplate), (ApiContext caller, InMemoryStore store)
            => ApiResults.Ok(store.Read(data => data.PermissionGroups
                .Where(g => g.TenantKey == caller.Tenant)
                .OrderBy(g => g.Name)
                .Select(g => new GetPermissionGroupsRequest.PermissionGroup(g.Id, g.Name, g.Users.Count))
                .ToArray())));

        admin.MapGet(Route(RetrieveTenantPropertiesRequest.RouteTemplate), (ApiContext caller, InMemoryStore store)
            => store.Read(data => data.FindTenant(caller.Tenant)) is { } tenant
                ? ApiResults.Ok(new RetrieveTenantPropertiesRequest.TenantProperties(tenant.ClaimsEnabled, tenant.SettlementsEnabled))
                : ApiResults.Fail<RetrieveTenantPropertiesRequest.TenantProperties>(StatusCodes.Status404NotFound));

        // Internal users of the tenant (collaborators get their access from their partners), by name or email.
        admin.MapGet(Route(SearchUsersRequest.RouteTemplate), (string? searchTerm, ApiContext caller, InMemoryStore store)
            => ApiResults.Ok(store.Read(data => data.UsersOfTenant(caller.Tenant)
                .Where(u => data.UserTypeIn(u.Key, caller.Tenant)?.IsInternal() == true)
                .Where(u => SharedEndpoints.NameMatches(u.Name, searchTerm) || SharedEndpoints.NameMatches(u.Email, searchTerm))
                .OrderBy(u => u.Name)
                .Select(u => new SearchUsersRequest.User(u.Key, u.Name, u.Email))
                .ToArray())));

        admin.MapGet(Route(SearchTradingPartnersRequest.RouteTemplate), (string? searchTerm, ApiContext caller, InMemoryStore store)
            => ApiResults.Ok(store.Read(data => data.TradingPartners
                .Where(p => p.TenantKey == caller.Tenant && SharedEndpoints.NameMatches(p.Name, searchTerm))
                .OrderBy(p => p.Name)
                .Select(p => new SearchTradingPartnersRequest.TradingPartner(p.Id, p.Name))
                .ToArray())));

        admin.MapGet(Route(SearchCategoriesRequest.RouteTemplate), (string? searchTerm, ApiContext caller, InMemoryStore store)
            => ApiResults.Ok(store.Read(data => data.SettingsOf(caller.Tenant).Categories
                .Where(c => SharedEndpoints.NameMatches(c.Name, searchTerm))
                .OrderBy(c => c.Name)
                .Select(c => new SearchCategoriesRequest.Category(c.Name))
                .ToArray())));

        admin.MapPost(Route(CheckDuplicatePermissionGroupNamesOnCreateRequest.RouteTemplate), (CheckDuplicatePermissionGroupNamesOnCreateRequest request, ApiContext caller, InMemoryStore store)
            => ApiResults.Ok(store.Read(data => NameTaken(data, caller.Tenant, request.PermissionGroup?.Name, exceptId: null))));

        // The id is the last path segment when it is one, else the body's (a client posting the bare template still works).
        admin.MapPost(Route(CheckDuplicatePermissionGroupNamesOnUpdateRequest.RouteTemplate), (string permissionGroupId, CheckDuplicatePermissionGroupNamesOnUpdateRequest request, ApiContext caller, InMemoryStore store)
            => ApiResults.Ok(store.Read(data => NameTaken(
                data, caller.Tenant, request.PermissionGroup?.Name, Guid.TryParse(permissionGroupId, out var id) ? id : request.PermissionGroupId))));

        admin.MapPost(Route(CreatePermissionGroupRequest.RouteTemplate), (CreatePermissionGroupRequest request, ApiContext caller, InMemoryStore store) =>
        {
            if (request.PermissionGroup is not { } group || !new CreatePermissionGroupRequestValidator().Validate(request).IsValid)
            {
                return ApiResults.Fail<Guid>(StatusCodes.Status400BadRequest);
            }

            var id = store.Write(data =>
            {
                if (NameTaken(data, caller.Tenant, group.Name, exceptId: null))
                {
                    return (Guid?)null;
                }

                var entity = new PermissionGroupEntity { Id = Guid.NewGuid(), TenantKey = caller.Tenant };
                Apply(data, entity, group.Name, group.HasAccessToAllTradingPartners, group.PermissionType, group.TradingPartners, group.Users,
                    group.Categories, group.HasAccessToAllCategories, group.AppliesToClaims, group.AppliesToSettlements, group.IncludeUncategorisedAgreements);
                data.PermissionGroups.Add(entity);
                return entity.Id;
            });
            return id is { } newId ? ApiResults.Ok(newId) : ApiResults.Fail<Guid>(StatusCodes.Status409Conflict);
        });

        admin.MapGet("permission-group/{permissionGroupId:guid}", (Guid permissionGroupId, ApiContext caller, InMemoryStore store)
            => store.Read(data => data.FindPermissionGroup(caller.Tenant, permissionGroupId)) is { } g
                ? ApiResults.Ok(new GetPermissionGroupRequest.PermissionGroup(
                    g.Id, g.Name, g.HasAccessToAllTradingPartners, g.PermissionType, g.TradingPartners.ToArray(), g.Users.ToArray(), g.Categories.ToArray(),
                    g.HasAccessToAllCategories, g.AppliesToClaims ?? true, g.AppliesToSettlements ?? true, g.IncludeUncategorisedAgreements))
                : ApiResults.Fail<GetPermissionGroupRequest.PermissionGroup>(StatusCodes.Status404NotFound));

        // Body: the bare group (SavePermissionGroupHandler sends request.PermissionGroup).
        admin.MapPut("permission-group/{permissionGroupId:guid}", (Guid permissionGroupId, GroupToSave group, ApiContext caller, InMemoryStore store) =>
        {
            if (!new GroupToSave.PermissionGroupValidator().Validate(group).IsValid)
            {
                return ApiResults.Fail<Guid>(StatusCodes.Status400BadRequest);
            }

            var status = store.Write(data =>
            {
                if (data.FindPermissionGroup(caller.Tenant, permissionGroupId) is not { } entity)
                {
                    return StatusCodes.Status404NotFound;
                }

                if (NameTaken(data, caller.Tenant, group.Name, permissionGroupId))
                {
                    return StatusCodes.Status409Conflict;
                }

                Apply(data, entity, group.Name, group.HasAccessToAllTradingPartners, group.PermissionType, group.TradingPartners, group.Users,
                    group.Categories, group.HasAccessToAllCategories, group.AppliesToClaims, group.AppliesToSettlements, group.IncludeUncategorisedAgreements);
                return StatusCodes.Status200OK;
            });
            return status == StatusCodes.Status200OK ? ApiResults.Ok(permissionGroupId) : ApiResults.Fail<Guid>(status);
        });

        admin.MapDelete("permission-group/{permissionGroupId:guid}", (Guid permissionGroupId, ApiContext caller, InMemoryStore store)
            => store.Write(data => data.PermissionGroups.RemoveAll(g => g.TenantKey == caller.Tenant && g.Id == permissionGroupId)) > 0
                ? ApiResults.Done()
                : ApiResults.Status(StatusCodes.Status404NotFound));

        return api;
    }

    /// <summary>Shared RouteTemplate ("api/…") relative to the api group.</summary>
    private static string Route(string routeTemplate) => routeTemplate["api/".Length..];

    private static bool NameTaken(StoreData data, Guid tenantKey, string? name, Guid? exceptId)
        => !string.IsNullOrWhiteSpace(name) && data.PermissionGroups.Any(g => g.TenantKey == tenantKey
            && g.Id != exceptId
            && string.Equals(g.Name.Trim(), name.Trim(), StringComparison.OrdinalIgnoreCase));

    private static void Apply(
        StoreData data, PermissionGroupEntity entity, string name, bool allPartners, PermissionType permissionType, IEnumerable<Guid>? partners, IEnumerable<Guid>? users,
        IEnumerable<string>? categories, bool allCategories, bool? appliesToClaims, bool? appliesToSettlements, bool includeUncategorised)
    {
        entity.Name = name.Trim();
        entity.HasAccessToAllTradingPartners = allPartners;
        entity.PermissionType = permissionType;
        entity.TradingPartners = (partners ?? []).Distinct().Where(id => data.FindPartner(entity.TenantKey, id) is not null).ToList();
        entity.Users = (users ?? []).Distinct().Where(id => data.UserTypeIn(id, entity.TenantKey) is not null).ToList();
        entity.Categories = (categories ?? []).Where(c => !string.IsNullOrWhiteSpace(c)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        entity.HasAccessToAllCategories = allCategories;
        entity.AppliesToClaims = appliesToClaims;
        entity.AppliesToSettlements = appliesToSettlements;
        entity.IncludeUncategorisedAgreements = includeUncategorised;
    }
}
