using MediatR;

namespace ClaimsManagement.Shared.Features.Manage.Shared.Workflow;

/// <summary>
/// Request to approve open workflow step
/// </summary>
public record ApproveOpenWorkflowStepRequest(Guid ClaimOrSettlementId) : IRequest<Result<bool, string>>
{
    /// <summary>
    /// Endpoint route
    /// </summary>
    public const string RouteTemplate = "api/approve-open-workflow-step/{claimOrSettlementId}";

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
