/*
 * Describes a request for the lead collaborators of a claim or settlement that match a search
 * term. The reply says whether a collaborator step exists and lists the matching collaborators.
 */
using System.Web;

namespace ClaimsManagement.Shared.Features.Manage.Shared.Workflow;

public record GetLeadCollaboratorsIfStepExistsRequest(Guid ClaimOrSettlementId, string SearchTerm) : IRequest<Result<GetLeadCollaboratorsIfStepExistsRequest.WorkflowDetails>>
{
    public const string RouteTemplate = "api/get-lead-collaborators-with-workflow-info/{claimOrSettlementId}";
    private const string RouteTemplateParameter = "{claimOrSettlementId}";

    /// <summary>
    /// Only the search term is URL-encoded and the id goes in as given, so ("abc", "a b") gives
    /// api/get-lead-collaborators-with-workflow-info/abc?searchTerm=a+b.
    /// </summary>
    public static new string GetRoute(string claimOrSettlementId, string searchTerm)
        => RouteTemplate.Replace(RouteTemplateParameter, claimOrSettlementId) +
            $"?searchTerm={HttpUtility.UrlEncode(searchTerm)}";

    public record WorkflowDetails(bool HasCollaboratorStep, CollaboratorModel[] Collaborators);
    public record CollaboratorModel(Guid UserKey, string Name, string Email);
}
