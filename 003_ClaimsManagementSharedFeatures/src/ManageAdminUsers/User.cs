/*
 * User pairs a user's id with their UserType, and both are set by the constructor.
 */
using ClaimsManagement.Shared.Features.Permissions;

namespace ClaimsManagement.Shared.Features.ManageAdminUsers
{
    public class User
    {
        public User(Guid id, UserType userType)
        {
            Id = id;
            UserType = userType;
        }

        public Guid Id { get; set; }
        public UserType UserType { get; set; }
    }
}
