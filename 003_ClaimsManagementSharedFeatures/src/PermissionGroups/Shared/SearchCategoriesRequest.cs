using MediatR;
using System.Web;

namespace ClaimsManagement.Shared.Features.PermissionGroups.Shared;

/// <summary>
/// Request type for searching categories.
/// </summary>
/// <param name="SearchTerm">The search term to fit the names of categories to be returned.</param>
public record SearchCategoriesRequest(string SearchTerm) : IRequest<Result<SearchCategoriesRequest.Category[]>>
{
    public const string RouteTemplate = "api/permission-group/categories";

    /// <summary>
    /// The term is URL-encoded so spaces, "&amp;" and "=" survive the query string, and "a b&amp;c"
    /// becomes "a+b%26c". A null term encodes to nothing, leaving "searchTerm=" empty.
    /// </summary>
    public static string GetRoute(string searchTerm) => $"{RouteTemplate}?searchTerm={HttpUtility.UrlEncode(searchTerm)}";

    /// <summary>
    /// Record type representing a search result.
    /// </summary>
    /// <param name="Name">The name of the category.</param>
    public record Category(string Name);
}
