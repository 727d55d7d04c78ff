/*
 * Field attribute holding visibility, collaborator display and permission mode, which
 * EnumExtensions reads to filter enum values per user.
 */
using ClaimsManagement.Shared.Features.Permissions;

namespace ClaimsManagement.Shared.Attributes;

[AttributeUsage(AttributeTargets.Field)]
public class VisibilityAttribute(bool isVisible, bool showToCollaborators, PermissionMode mode) : Attribute
{
    public bool IsVisible { get; } = isVisible;
    public bool ShowToCollaborators { get; } = showToCollaborators;
    public PermissionMode PermissionMode { get; } = mode;
}
