namespace ClaimsManagement.Shared.Features.Permissions;

/// <summary>
/// Represents the type of user and the activity.
/// </summary>
public enum UserType
{
    /// <summary>
    /// The user is a Platform Admin.
    /// </summary>
    PlatformAdmin,

    /// <summary>
    /// The user is a Tenant Admin.
    /// </summary>
    TenantAdmin,

    /// <summary>
    /// The user is a normal user.
    /// </summary>
    User,

    /// <summary>
    /// The user is a collaborator.
    /// </summary>
    Collaborator
}
