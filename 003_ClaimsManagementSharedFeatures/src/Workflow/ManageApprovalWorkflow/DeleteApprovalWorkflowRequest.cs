using MediatR;

namespace ClaimsManagement.Shared.Features.Workflow.ManageApprovalWorkflow;

/// <summary>
/// Deletes an approval workflow
/// </summary>
/// <param name="ApprovalWorkflowId">The identifier of the approval workflow</param>
public record DeleteApprovalWorkflowRequest(Guid ApprovalWorkflowId) : IRequest<Result>
{
    /// <summary>
    /// The placeholder name must match RouteTemplateParameter exactly or Replace leaves the
    /// template unchanged.
    /// </summary>
    public const string RouteTemplate = "api/workflow/{workflowGroupId}";
    private const string RouteTemplateParameter = "{workflowGroupId}";

    /// <summary>
    /// Substitutes the id into the route template; an empty id yields a trailing slash,
    /// "api/workflow/".
    /// </summary>
    public static string GetRoute(string approvalWorkflowId)
    {
        return RouteTemplate.Replace(RouteTemplateParameter, approvalWorkflowId);
    }
}
