/*
 * Holds a collaborator's Claims and Settlements permission flags and user type, set through the
 * constructor and still writable through public setters.
 */
using MediatR;

namespace ClaimsManagement.Shared.Features.Permissions
{
    /// <summary>
    /// Represents the permissions a collaborator has.
    /// </summary>
    public class UserPermissions
    {
        /// <summary>
        /// The four booleans are positional, so swapping two arguments still compiles but assigns
        /// the wrong permission.
        /// </summary>
        public UserPermissions(
            bool hasAnyClaimsPermissions, 
            bool hasClaimsWritePermission, 
            bool hasAnySettlementsPermissions, 
            bool hasSettlementsWritePermission, 
            UserType userType)

        {
            HasAnyClaimsPermissions = hasAnyClaimsPermissions;
            HasClaimsWritePermission = hasClaimsWritePermission;
            HasAnySettlementsPermissions = hasAnySettlementsPermissions;
            HasSettlementsWritePermission = hasSettlementsWritePermission;
            UserType = userType;
        }

        /// <summary>
        /// Nothing here makes a write flag imply its matching any-permissions flag; each is stored
        /// independently.
        /// </summary>
        public bool HasAnyClaimsPermissions { get; set; }

        public bool HasClaimsWritePermission { get; set; }

        public bool HasAnySettlementsPermissions { get; set; }

        public bool HasSettlementsWritePermission { get; set; }

        public UserType UserType { get; set; }
    }
}
