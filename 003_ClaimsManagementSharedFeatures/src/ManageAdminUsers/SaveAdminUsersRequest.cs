using MediatR;

namespace ClaimsManagement.Shared.Features.ManageAdminUsers;

/// <summary>
/// A request to save a users to the server
/// </summary>
/// <param name="Users">The users</param>
public record SaveAdminUsersRequest(IEnumerable<User> Users) : IRequest<Result>
{
    /// <summary>
    /// The route for this request
    /// </summary>
    public const string RouteTemplate = "api/admin-users/save-admin-users";
}
