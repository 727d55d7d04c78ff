/*
 * Trading-partner search request whose route builder puts the term and both flags into a query
 * string; matches come back as key-and-name records.
 */
using System;
using System.Web;
using MediatR;

namespace ClaimsManagement.Shared.Features.Shared.PartnerPicker;

public record GetTradingPartnersRequest(string SearchTerm, bool GetClaimsPartners, bool GetPartnersWithWriteAccess) : IRequest<Result<TradingPartner[]>>
{
    public const string RouteTemplate = "api/trading-partners";

    /// <summary>
    /// Booleans interpolate as "True" or "False".
    /// </summary>
    public static string GetRoute(string searchTerm, bool getClaimsPartners, bool getPartnersWithWriteAccess) =>
        $"{RouteTemplate}?searchTerm={HttpUtility.UrlEncode(searchTerm)}&getClaimsPartners={getClaimsPartners}&getPartnersWithWriteAccess={getPartnersWithWriteAccess}";
}

public record TradingPartner(Guid Key, string Name);
