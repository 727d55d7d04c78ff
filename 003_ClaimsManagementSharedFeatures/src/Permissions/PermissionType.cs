namespace ClaimsManagement.Shared.Features.Permissions;

/// <summary>
/// Represents the type of permission a user has.
/// </summary>
public enum PermissionType
{
    /// <summary>
    /// The user has read permission.
    /// </summary>
    Read = 0,

    /// <summary>
    /// The user has write permission.
    /// </summary>
    Write = 1,
}
