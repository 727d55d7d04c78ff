/*
 * Converts an ActiveTenant into a profile menu Tenant, turning its Key into a string Id and
 * copying the name, image and identifier.
 */
using ClaimsManagement.Client.Features.Shared;
using Enable.Design.Layout.ProfileMenu;

namespace ClaimsManagement.Client.Extensions
{
    public static class ActiveTenantExtensions
    {
        public static Tenant ConvertToProfileMenuTenant(this ActiveTenant activeTenant)
        {
            return new Tenant(activeTenant.Key.ToString(), activeTenant.Name, activeTenant.ImageUri, activeTenant.TenantIdentifier);
        }
    }
}
