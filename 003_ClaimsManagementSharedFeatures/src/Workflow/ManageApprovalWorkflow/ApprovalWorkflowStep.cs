/*
 * Describes one approval step as a name, the workflow group it belongs to (an id and a name) and
 * two boolean flags. The nested validator checks only the step's name.
 */
using System;
using ClaimsManagement.Languages.Features.Workflow;
using ClaimsManagement.Languages.General;
using FluentValidation;

namespace ClaimsManagement.Shared.Features.Workflow.ManageApprovalWorkflow
{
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
                RuleFor(x => x.Name)
                    .NotEmpty().WithMessage(General.NameIsEmpty);

                // Rejects a name equal to WorkflowShared.SelectWorkflowGroup and reports it with
                // the same empty-name message as the rule above. Both rules run, so a blank name
                // fails only the first one.
                RuleFor(x => x.Name)
                    .NotEqual(WorkflowShared.SelectWorkflowGroup).WithMessage(General.NameIsEmpty);
            }
        }
    }

    /// <summary>
    /// Pairs a group Guid with a name. No validator is defined for this type, so neither value is
    /// checked when a step is validated.
    /// </summary>
    public class ApprovalWorkflowStepWorkflowGroup
    {
        public ApprovalWorkflowStepWorkflowGroup(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
