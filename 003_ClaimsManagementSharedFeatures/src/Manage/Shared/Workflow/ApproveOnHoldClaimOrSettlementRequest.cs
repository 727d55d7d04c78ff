using MediatR;

namespace ClaimsManagement.Shared.Features.Manage.Shared.Workflow;

/// <summary>
/// Request to approve on-hold claim or settlement
/// </summary>
public record ApproveOnHoldClaimOrSettlementRequest(Guid ClaimOrSettlementId) : IRequest<Result<bool, string>>
{
    /// <summary>
    /// Endpoint route
    /// </summary>
    public const string RouteTemplate = "api/approve-on-hold-claim-or-settlement/{claimOrSettlementId}";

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
