namespace ClaimsManagement.Shared.Features.Permissions;

/// <summary>
/// Represents the activity mode.
/// </summary>
public enum PermissionMode
{
    /// <summary>
    /// We are in claims mode, or the feature is shared.
    /// </summary>
    Claims,

    /// <summary>
    /// We are in settlements mode.
    /// </summary>
    Settlements,

    /// <summary>
    /// Means no mode restriction: a VisibilityAttribute with None shows the value in every mode,
    /// and GetPermissionMode returns None for values without the attribute.
    /// </summary>
    None
}
