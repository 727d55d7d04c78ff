using System.Collections.Generic;
using MediatR;

namespace ClaimsManagement.Shared.Features.Manage.Shared.Workflow;

/// <summary>
/// Request to adjust claim or settlement
/// </summary>
public record AdjustClaimOrSettlementRequest(
    Guid ClaimOrSettlementId,
    IDictionary<string, decimal> AgreementValues,
    string CommentText) : IRequest<Result>
{
    /// <summary>
    /// Endpoint route
    /// </summary>
    public const string RouteTemplate = "api/adjust-claim-or-settlement/{claimOrSettlementId}";

    /// <summary>
    /// Endpoint route parameter
    /// </summary>
    public const string RouteTemplateParameter = "{claimOrSettlementId}";
    
    /// <summary>
    /// Gets endpoint route
    /// </summary>
    /// <param name="claimOrSettlementId">Claim or settlement id</param>
    public static string GetRoute(string claimOrSettlementId) =>
        RouteTemplate.Replace(RouteTemplateParameter, claimOrSettlementId);
}
