/*
 * Wraps a new workflow group in a MediatR request whose result is a Guid. Its validator delegates
 * to the group's own validator, so only the group name is checked.
 */
using FluentValidation;
using MediatR;

namespace ClaimsManagement.Shared.Features.Workflow.CreateWorkflowGroup;

public record CreateWorkflowGroupRequest(WorkflowGroup WorkflowGroup) : IRequest<Result<Guid>>
{
    public const string RouteTemplate = "api/workflow/groups/create";
}

public class CreateWorkflowGroupRequestValidator : AbstractValidator<CreateWorkflowGroupRequest>
{
    public CreateWorkflowGroupRequestValidator()
    {
        RuleFor(x => x.WorkflowGroup)
            .SetValidator(new WorkflowGroup.WorkflowGroupValidator());
    }
}
