using MediatR;
using System.Web;

namespace ClaimsManagement.Shared.Features.PermissionGroups.Shared;

/// <summary>
/// Request type for searching trading partners.
/// </summary>
/// <param name="SearchTerm">The search term to fit the names of the trading partners to be returned.</param>
public record SearchTradingPartnersRequest(string SearchTerm) : IRequest<Result<SearchTradingPartnersRequest.TradingPartner[]>>
{
    public const string RouteTemplate = "api/permission-group/trading-partners";

    /// <summary>
    /// Encoding keeps reserved characters inside the single searchTerm value. "x&amp;y" becomes
    /// "x%26y", so it is not split into a second parameter.
    /// </summary>
    public static string GetRoute(string searchTerm) => $"{RouteTemplate}?searchTerm={HttpUtility.UrlEncode(searchTerm)}";

    /// <summary>
    /// Record type representing a search result.
    /// </summary>
    /// <param name="Id">The ID of the trading partner.</param>
    /// <param name="Name">The Name of the trading partner.</param>
    public record TradingPartner(Guid Id, string Name);
}
