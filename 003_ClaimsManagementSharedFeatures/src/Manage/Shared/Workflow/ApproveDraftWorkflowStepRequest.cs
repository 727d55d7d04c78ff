using MediatR;

namespace ClaimsManagement.Shared.Features.Manage.Shared.Workflow;

/// <summary>
/// Approve draft workflow step request
/// </summary>
public record ApproveDraftWorkflowStepRequest(
    Guid ClaimOrSettlementId,
    Guid[] CollaboratorIds) : IRequest<Result<bool, string>>
{
    /// <summary>
    /// Endpoint route
    /// </summary>
    public const string RouteTemplate = "api/approve-draft-workflow-step/{claimOrSettlementId}";

    /// <summary>
    /// Endpoint route parameter
    /// </summary>
    private const string RouteTemplateParameter = "{claimOrSettlementId}";
    
    /// <summary>
    /// Gets endpoint route
    /// </summary>
    /// <param name="claimOrSettlementId">Claim or settlement id</param>
    public static string GetRoute(string claimOrSettlementId) =>
        RouteTemplate.Replace(RouteTemplateParameter, claimOrSettlementId);
}
