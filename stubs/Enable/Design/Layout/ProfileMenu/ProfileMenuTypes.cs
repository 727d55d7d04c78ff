// Stand-in for the profile menu's data types: a tenant, the signed-in user and a link.
namespace Enable.Design.Layout.ProfileMenu;

public record Tenant(string Id, string Name, string ImageUri, string TenantIdentifier);

public record UserContext(string Id, string Name, string AvatarUrl, Tenant Tenant);

public record LinkAction(string Text, string Url);
