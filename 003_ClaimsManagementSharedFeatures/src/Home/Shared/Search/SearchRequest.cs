/*
 * MediatR search request returning claims or settlements flagged by IsSettlement.
 */
namespace ClaimsManagement.Shared.Features.Home.Shared.Search {
  using MediatR;

  using System.Web;

  public record SearchRequest (string SearchTerm) : IRequest <Result <SearchRequest.ClaimOrSettlement []>> {
    public record ClaimOrSettlement (Guid Key, string Name, bool IsSettlement);

    /// <summary>
    /// Encoding keeps terms like "a&amp;b" from splitting the query string.
    /// </summary>
    public static string GetRoute (string searchTerm)
      => $"{RouteTemplate}?searchTerm={HttpUtility.UrlEncode (searchTerm)}";

    public const string RouteTemplate = "api/search";
  }
}
