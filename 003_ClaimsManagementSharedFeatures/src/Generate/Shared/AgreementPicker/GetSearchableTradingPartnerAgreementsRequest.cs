/*
 * Request for a trading partner's agreements, filtered by agreement name and a claims flag;
 * GetRoute puts the partner id into the route template and appends both values as query
 * parameters.
 */
namespace ClaimsManagement.Shared.Features.Generate.Shared.AgreementPicker;

using MediatR;
using System;

public record GetSearchableTradingPartnerAgreementsRequest(
    Guid TradingPartnerId,
    string AgreementName,
    bool IsClaims) : IRequest<Result<Agreement[]>>
{
    public const string RouteTemplate = "api/searchable-partner-agreements/{tradingPartnerId}";
    private const string RouteTemplateParameter = "{tradingPartnerId}";

    public static string GetRoute(string tradingPartnerId, string agreementName, bool isClaims)
    {
        // Only the agreement name is URL-encoded; the bool is written as True or False.
        return $"{RouteTemplate.Replace(RouteTemplateParameter, tradingPartnerId)}?" +
               $"agreementName={System.Web.HttpUtility.UrlEncode(agreementName)}&" +
               $"isClaims={isClaims}";
    }
}
