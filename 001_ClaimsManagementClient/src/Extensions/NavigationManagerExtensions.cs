using Microsoft.AspNetCore.Components;

namespace ClaimsManagement.Client.Extensions
{
    public static class NavigationManagerExtensions
    {
        public static string GetActiveTenantIdentifier(this NavigationManager navManager)
        {
            // A split of exactly three parts passes this check, but index 3 is then out of range
            // and throws.
            if (navManager.Uri.Split("/").Length < 3)
            {
                return "";
            }
            return navManager.Uri.Split("/")[3];
        }
    }
}
