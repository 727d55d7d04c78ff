/*
 * Carries the id of an existing approval workflow together with its new contents. The contents are
 * checked by the approval workflow validator, which covers the name and each step.
 */
using ClaimsManagement.Shared.Features.Workflow.CreateApprovalWorkflow;
using FluentValidation;
using MediatR;

namespace ClaimsManagement.Shared.Features.Workflow.ManageApprovalWorkflow;

public record UpdateApprovalWorkflowRequest(Guid ApprovalWorkflowId, ApprovalWorkflow ApprovalWorkflow) : IRequest<Result>
{
    public const string RouteTemplate = "api/workflow/{approvalWorkflowId}";
    public const string RouteTemplateParameter = "{approvalWorkflowId}";

    /// <summary>
    /// Substitutes the given id for the placeholder, so "42" yields "api/workflow/42".
    /// </summary>
    public static string GetRoute(string approvalWorkflowId) =>
        RouteTemplate.Replace(RouteTemplateParameter, approvalWorkflowId);
}

public class CreateApprovalWorkflowRequestValidator : AbstractValidator<UpdateApprovalWorkflowRequest>
{
    public CreateApprovalWorkflowRequestValidator()
    {
        RuleFor(x => x.ApprovalWorkflow)
            .SetValidator(new ApprovalWorkflow.ApprovalWorkflowValidator());
    }
}
