/*
 * Request to save the chosen collaborator ids on a claim or settlement.
 */
namespace ClaimsManagement.Shared.Features.Manage.Shared.Workflow;

public record SaveLeadCollaboratorsOnClaimOrSettlementRequest(Guid ClaimOrSettlementId, Guid[] CollaboratorIds) : IRequest<Result>
{
    public const string RouteTemplate = "api/save-lead-collaborators";
}
