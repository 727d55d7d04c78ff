/*
 * SearchUsersRequest is a MediatR request that searches admin users by term and returns a Result
 * wrapping an array of matching users.
 */
using System.Web;
using ClaimsManagement.Shared.Features.Permissions;
using MediatR;

namespace ClaimsManagement.Shared.Features.ManageAdminUsers;

public record SearchUsersRequest(string SearchTerm) : IRequest<Result<SearchUsersRequest.User[]>>
{
    public const string RouteTemplate = "api/admin-users/users";
    
    /// <summary>
    /// The term is URL-encoded, so GetRoute("jo smith") gives
    /// "api/admin-users/users?searchTerm=jo+smith".
    /// </summary>
    public static string GetRoute(string searchTerm) =>
        $"{RouteTemplate}?searchTerm={HttpUtility.UrlEncode(searchTerm)}";

    public record User(Guid Id, string Name, string Email, UserType UserType);
}
