/*
 * Holds the profile menu's URLs, each an empty string rather than null when unset, with Key as
 * their settings name.
 */
namespace ClaimsManagement.Client.Infrastructure;

public class HeaderSettings
{
    public const string Key = "ProfileMenu";

    public string MyAccountUrl { get; set; } = string.Empty;
    public string SignOutUrl { get; set; } = string.Empty;
    public string AvatarUrl { get; set; } = string.Empty;
    public string TenantLogoUrl { get; set; } = string.Empty;
    public string EnableAppsUrl { get; set; } = string.Empty;

}
