/*
 * Request for one settlement by id, answered with a mapped claim-or-settlement view; it has the
 * same route template as the delete request.
 */
using ClaimsManagement.Shared.Features.Manage.Shared;

namespace ClaimsManagement.Shared.Features.Manage.ManageSettlement;

public record GetSettlementRequest(Guid SettlementId) : IRequest<Result<MappedClaimOrSettlement>>
{
    public const string RouteTemplate = "api/settlement/{settlementId}";
    private const string RouteTemplateParameter = "{settlementId}";

    /// <summary>
    /// Fills the placeholder with the caller's text unchanged, with no encoding or format check on
    /// the id.
    /// </summary>
    public static string GetRoute(string settlementId) => RouteTemplate.Replace(RouteTemplateParameter, settlementId);
}
