/*
 * Describes an approval workflow as a name plus a sequence of steps. Its validator requires a name
 * and runs the step validator on every step.
 */
using ClaimsManagement.Languages.Features.Workflow;
using ClaimsManagement.Languages.General;
using FluentValidation;

namespace ClaimsManagement.Shared.Features.Workflow.CreateApprovalWorkflow;

public class ApprovalWorkflow
{
    public ApprovalWorkflow(string name, IEnumerable<ApprovalWorkflowStep> steps)
    {
        Name = name;
        Steps = steps;
    }

    public string Name { get; set; }

    public bool IsActive { get; set; }

    public bool IsDefault { get; set; }

    public IEnumerable<ApprovalWorkflowStep> Steps { get; set; }

    /// <summary>
    /// Builds a fresh instance on every read, with an empty name and no steps, so it fails the name
    /// rule until it is filled in.
    /// </summary>
    public static ApprovalWorkflow DefaultApprovalWorkflow =>
        new ApprovalWorkflow(string.Empty, Array.Empty<ApprovalWorkflowStep>());

    public class ApprovalWorkflowValidator : AbstractValidator<ApprovalWorkflow>
    {
        public ApprovalWorkflowValidator()
        {
            RuleFor(x => x.Name)
                .NotEmpty().WithMessage(General.NameIsEmpty);

            RuleForEach(x => x.Steps)
                .SetValidator(new ApprovalWorkflowStep.ApprovalWorkflowStepValidator());
        }
    }
}
