/*
 * Describes one approval step: its name, the workflow group it refers to and two flags, all set
 * through the constructor. Its validator checks only the name.
 */
using ClaimsManagement.Languages.Features.Workflow;
using ClaimsManagement.Languages.General;
using FluentValidation;

namespace ClaimsManagement.Shared.Features.Workflow.CreateApprovalWorkflow;

public class ApprovalWorkflowStep
{
    public ApprovalWorkflowStep(string name, ApprovalWorkflowStepWorkflowGroup workflowGroup, bool isCollaboratorStep, bool isTradingPartnerStandingStep)
    {
        Name = name;
        WorkflowGroup = workflowGroup;
        IsCollaboratorStep = isCollaboratorStep;
        IsTradingPartnerStandingStep = isTradingPartnerStandingStep;
    }

    public string Name { get; set; }

    public ApprovalWorkflowStepWorkflowGroup WorkflowGroup { get; set; }

    public bool IsCollaboratorStep { get; set; }

    public bool IsTradingPartnerStandingStep { get; set; }

    public class ApprovalWorkflowStepValidator : AbstractValidator<ApprovalWorkflowStep>
    {
        public ApprovalWorkflowStepValidator()
        {
            // A name equal to WorkflowShared.SelectWorkflowGroup is rejected as well as an empty
            // one, and both failures report the same message.
            RuleFor(x => x.Name)
                .NotEmpty().WithMessage(General.NameIsEmpty)
                .NotEqual(WorkflowShared.SelectWorkflowGroup).WithMessage(General.NameIsEmpty);
        }
    }
}
