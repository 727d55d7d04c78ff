/*
 * A MediatR request for one approval workflow by id, answered with a Result holding the workflow's
 * name and ordered steps; GetRoute builds the matching URL for callers.
 */
using MediatR;

namespace ClaimsManagement.Shared.Features.Workflow.ManageApprovalWorkflow;

/// <summary>
/// Gets the steps for the approval workflow
/// </summary>
public record GetApprovalWorkflowRequest(Guid ApprovalWorkflowId) : IRequest<Result<GetApprovalWorkflowRequest.ApprovalWorkflow>>
{
    public const string RouteTemplate = "api/workflow/{approvalWorkflowId}";
    public const string RouteTemplateParameter = "{approvalWorkflowId}";
    /// <summary>
    /// The id text is put into the template as given, so GetRoute("abc") returns
    /// "api/workflow/abc".
    /// </summary>
    public static string GetRoute(string approvalWorkflowId) => RouteTemplate.Replace(RouteTemplateParameter, approvalWorkflowId);

    public record ApprovalWorkflow(Guid Id, string Name, IEnumerable<ApprovalWorkflowStep> Steps);

    /// <summary>
    /// Each step carries the group it belongs to and two flags.
    /// </summary>
    public record ApprovalWorkflowStep(string Name, Guid Id, ApprovalWorkflowStepGroup Group, bool IsCollaboratorStep, bool IsTradingPartnerStandingStep);

    public record ApprovalWorkflowStepGroup(Guid Id, string Name);
}
