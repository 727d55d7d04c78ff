/*
 * MediatR request for users matching a search term, returned as key, name and email; GetRoute
 * URL-encodes the term, so "a b" becomes "a+b".
 */
using MediatR;
using System.Web;

namespace ClaimsManagement.Shared.Features.ActivityListing.UserPicker;

public record GetUsersRequest(string SearchTerm) : IRequest<Result<GetUsersRequest.User[]>>
{
    public const string RouteTemplate = "api/users";

    public record User(Guid Key, string Name, string Email);

    public static string GetRoute(string searchTerm)
        => $"api/users?searchTerm={HttpUtility.UrlEncode(searchTerm)}";
}
