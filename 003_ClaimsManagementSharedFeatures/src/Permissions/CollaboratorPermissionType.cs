namespace ClaimsManagement.Shared.Features.Permissions;

/// <summary>
/// Represents the type of permission a collaborator has.
/// </summary>
public enum CollaboratorPermissionType
{
    /// <summary>
    /// The user is a regular collaborator.
    /// </summary>
    Collaborator = 0,

    /// <summary>
    /// The user is a lead collaborator or the original requester.
    /// </summary>
    LeadCollaborator = 1
}
