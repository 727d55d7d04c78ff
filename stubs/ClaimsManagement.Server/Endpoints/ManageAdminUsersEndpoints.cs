// Stands in for the backend's admin-users API: which of the tenant's internal users are its administrators.
using ClaimsManagement.Server.Endpoints.Shared;
using ClaimsManagement.Server.Store;
using ClaimsManagement.Shared.Features.ManageAdminUsers;
using ClaimsManagement.Shared.Features.Permissions;

namespace ClaimsManagement.Server.Endpoints;

/// <summary>
/// The page toggles users between TenantAdmin and User (the tenant's own user types; PlatformAdmins
/// and Collaborators are not listed and cannot be changed here). A user's type drives their
/// permissions and so their menu.
/// </summary>
public static class ManageAdminUsersEndpoints
{
    private static readonly UserType[] Managed = [UserType.TenantAdmin, UserType.User];

    public static RouteGroupBuilder MapManageAdminUsersEndpoints(this RouteGroupBuilder api)
    {
        api.MapGet("admin-users/users", (string? searchTerm, ApiContext caller, InMemoryStore store)
            => ApiResults.Ok(store.Read(data => data.UsersOfTenant(caller.Tenant)
                .Select(u => (User: u, Type: data.UserTypeIn(u.Key, caller.Tenant)!.Value))
                .Where(x => Managed.Contains(x.Type) && WorkflowEndpoints.UserMatches(x.User, searchTerm))
                .OrderBy(x => x.User.Name)
                .Select(x => new SearchUsersRequest.User(x.User.Key, x.User.Name, x.User.Email, x.Type))
                .ToArray())))
            .RequireTenantAdmin();

        // Status only: sets every listed user's type; 400 (nothing changed) when a user is not a
        // TenantAdmin/User of the tenant or the new type is not one of those.
        api.MapPost("admin-users/save-admin-users", (SaveAdminUsersRequest request, ApiContext caller, InMemoryStore store) => store.Write(data =>
        {
            var changes = (request.Users ?? [])
                .Select(u => (Membership: data.FindUser(u.Id)?.Tenants.FirstOrDefault(m => m.TenantKey == caller.Tenant), u.UserType))
                .ToList();
            if (changes.Any(c => c.Membership is null || !Managed.Contains(c.Membership.UserType) || !Managed.Contains(c.UserType)))
            {
                return ApiResults.Status(StatusCodes.Status400BadRequest);
            }

            changes.ForEach(c => c.Membership!.UserType = c.UserType);
            return ApiResults.Done();
        })).RequireTenantAdmin();

        return api;
    }
}
