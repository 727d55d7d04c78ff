/*
 * Asynchronously yields a UserPermissions value for the tenant described by a
 * TenantSettingMapping.
 */
using ClaimsManagement.Client.Features.Shared;

namespace ClaimsManagement.Client.Features.Permissions
{
    public interface IPermissionsService
    {
        Task<ClaimsManagement.Shared.Features.Permissions.UserPermissions> GetPermissionsForTenant(TenantSettingMapping activeTenant);
    }
}
