using System.Web;

namespace ClaimsManagement.Shared.Features.AgreementsListing.Shared;

/// <summary>
/// Request to get categories for an agreement query.
/// </summary>
/// <param name="SearchTerm">Optional search term to filter categories.</param>
public record GetCategoriesRequest(string SearchTerm) : IRequest<Result<GetCategoriesRequest.Category[]>>
{
    /// <summary>
    /// The route template for the Get Categories endpoint.
    /// </summary>
    public const string RouteTemplate = "api/categories";

    /// <summary>
    /// Null or empty search term yields the bare route with no query string, so both mean "all
    /// categories"; e.g. "a b" becomes "api/categories?searchTerm=a+b".
    /// </summary>
    public static string GetRoute(string searchTerm)
    {
        var route = RouteTemplate;

        // UrlEncode keeps characters like & or = from splitting the query.
        if (!string.IsNullOrEmpty(searchTerm))
            route += $"?searchTerm={HttpUtility.UrlEncode(searchTerm)}";
            
        return route;
    }

    public record Category(Guid Id, string Name);
}
