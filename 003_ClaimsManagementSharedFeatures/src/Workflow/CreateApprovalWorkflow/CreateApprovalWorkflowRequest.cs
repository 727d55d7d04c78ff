/*
 * Defines the request that creates an approval workflow and answers with the new workflow's Guid
 * in a Result, plus a FluentValidation validator that checks it.
 */
using FluentValidation;
using MediatR;

namespace ClaimsManagement.Shared.Features.Workflow.CreateApprovalWorkflow;
public record CreateApprovalWorkflowRequest(ApprovalWorkflow ApprovalWorkflow) : IRequest<Result<Guid>>
{
    public const string RouteTemplate = "api/workflow/create";
}

public class CreateApprovalWorkflowRequestValidator : AbstractValidator<CreateApprovalWorkflowRequest>
{
    public CreateApprovalWorkflowRequestValidator()
    {
        // The workflow's own rules live in the nested validator that ApprovalWorkflow exposes, and
        // this rule applies them to the payload.
        RuleFor(x => x.ApprovalWorkflow).SetValidator(new ApprovalWorkflow.ApprovalWorkflowValidator());
    }
}
