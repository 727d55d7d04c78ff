/*
 * Converts a profile menu Tenant back into an ActiveTenant by parsing its string Id as a Guid and
 * copying the name, image and identifier.
 */
using ClaimsManagement.Client.Features.Shared;
using Enable.Design.Layout.ProfileMenu;

namespace ClaimsManagement.Client.Extensions
{
    public static class ProfileMenuTenantExtensions
    {
        public static ActiveTenant ConvertToActiveTenant(this Tenant profileMenuTenant)
        {
            bool isValidGuid = Guid.TryParse(profileMenuTenant.Id, out Guid tenantId);
            if (!isValidGuid)
            {
                // An Id that is not a valid Guid throws here instead of producing an empty key.
                throw new InvalidCastException($"Cannot convert {profileMenuTenant.Id} to valid Guid");
            }
            return new ActiveTenant(tenantId, profileMenuTenant.Name, profileMenuTenant.ImageUri, profileMenuTenant.TenantIdentifier);
        }
    }
}
