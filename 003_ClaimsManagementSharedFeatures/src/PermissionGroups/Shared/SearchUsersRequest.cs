/*
 * A MediatR request for users matching a search term, answered with an array of id, name and email
 * records.
 */
using MediatR;
using System.Web;

namespace ClaimsManagement.Shared.Features.PermissionGroups.Shared;

public record SearchUsersRequest(string SearchTerm) : IRequest<Result<SearchUsersRequest.User[]>>
{
    public const string RouteTemplate = "api/permission-group/users";

    public static string GetRoute(string searchTerm)
    {
        // UrlEncode turns spaces into '+' and escapes '&', so "a b" gives
        // "api/permission-group/users?searchTerm=a+b".
        return $"{RouteTemplate}?searchTerm={HttpUtility.UrlEncode(searchTerm)}";
    }

    public record User(Guid Id, string Name, string Email);
}
