/*
 * Holds an approval workflow as a name plus a sequence of steps. A nested FluentValidation
 * validator requires a non-empty name and runs the step validator on each step.
 */
using System.Collections.Generic;
using ClaimsManagement.Languages.General;
using FluentValidation;

namespace ClaimsManagement.Shared.Features.Workflow.ManageApprovalWorkflow
{
    public class ApprovalWorkflow
    {
        public ApprovalWorkflow(string name, IEnumerable<ApprovalWorkflowStep> steps)
        {
            Name = name;
            Steps = steps;
        }

        public string Name { get; set; }
        public IEnumerable<ApprovalWorkflowStep> Steps { get; set; }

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

        /// <summary>
        /// Builds a new instance on every access, so a caller's edits never reach another caller.
        /// Its empty name fails the validator's NotEmpty rule.
        /// </summary>
        public static ApprovalWorkflow DefaultApprovalWorkflow => new ApprovalWorkflow(string.Empty, []);
    }
}
