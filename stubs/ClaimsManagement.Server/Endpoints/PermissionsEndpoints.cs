// Stands in for the backend's permissions service: the caller's permissions, user type and collaborator roles per tenant.
using ClaimsManagement.Server.Endpoints.Shared;
using ClaimsManagement.Server.Store;
using ClaimsManagement.Shared.Features.Permissions;

namespace ClaimsManagement.Server.Endpoints;

/// <summary>These carry the tenant in the path (the client sends no x-tenant-key to them).</summary>
public static class PermissionsEndpoints
{
    public static RouteGroupBuilder MapPermissionsEndpoints(this RouteGroupBuilder api)
    {
        var group = api.MapGroup("permissions-service");

        group.MapGet("user-permissions/{tenantKey:guid}", (Guid tenantKey, ApiContext caller, InMemoryStore store)
            => store.Read(data => data.PermissionsFor(caller.UserKey, tenantKey)) is { } permissions
                ? ApiResults.Ok(permissions)
                : ApiResults.Fail<UserPermissions>(StatusCodes.Status403Forbidden));

        group.MapGet("user-type/{tenantKey:guid}", (Guid tenantKey, ApiContext caller, InMemoryStore store)
            => store.Read(data => data.UserTypeIn(caller.UserKey, tenantKey)) is { } userType
                ? ApiResults.Ok(userType)
                : ApiResults.Fail<UserType>(StatusCodes.Status403Forbidden));

        // Partner → Collaborator / LeadCollaborator; empty for users who collaborate on no partner.
        group.MapGet("collaborator-permissions-for-tenant/{tenantKey:guid}", (Guid tenantKey, ApiContext caller, InMemoryStore store) =>
        {
            var permissions = store.Read(data => data.UserTypeIn(caller.UserKey, tenantKey) is null
                ? null
                : data.CollaboratorPermissions(caller.UserKey, tenantKey));
            return permissions is null
                ? ApiResults.Fail<IDictionary<Guid, CollaboratorPermissionType>>(StatusCodes.Status403Forbidden)
                : ApiResults.Ok<IDictionary<Guid, CollaboratorPermissionType>>(permissions);
        });

        return api;
    }
}
