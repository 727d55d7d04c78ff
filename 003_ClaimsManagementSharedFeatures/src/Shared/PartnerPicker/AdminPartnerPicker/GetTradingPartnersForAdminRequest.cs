/*
 * Admin trading-partner search request whose route carries the encoded search term.
 */
using System.Web;
using MediatR;

namespace ClaimsManagement.Shared.Features.Shared.PartnerPicker.AdminPartnerPicker;

public record GetTradingPartnersForAdminRequest(string SearchTerm) : IRequest<Result<TradingPartner[]>>
{
    public const string RouteTemplate = "api/trading-partners-for-admin";

    /// <summary>
    /// UrlEncode turns spaces into '+' and escapes reserved characters.
    /// </summary>
    public static string GetRoute(string searchTerm) => $"{RouteTemplate}?searchTerm={HttpUtility.UrlEncode(searchTerm)}";
}
