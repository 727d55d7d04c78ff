/*
 * Holds the data for creating a workflow group: a name, the tenant it belongs to and the Guids of
 * its member users. Its validator checks only that the name is not empty.
 */
using ClaimsManagement.Languages.Features.Workflow;
using ClaimsManagement.Languages.General;
using FluentValidation;

namespace ClaimsManagement.Shared.Features.Workflow.CreateWorkflowGroup;

public class WorkflowGroup
{
    public WorkflowGroup(string name, Guid tenantId, IEnumerable<Guid> users)
    {
        Name = name;
        TenantId = tenantId;
        Users = users;
    }

    public string Name { get; set; }

    public Guid TenantId { get; set; }

    public IEnumerable<Guid> Users { get; set; }

    /// <summary>
    /// Returns a new empty group on each read, with a Guid.Empty tenant and no users.
    /// </summary>
    public static WorkflowGroup DefaultWorkflowGroup =>
        new WorkflowGroup(string.Empty, Guid.Empty, Array.Empty<Guid>());

    public class WorkflowGroupValidator : AbstractValidator<WorkflowGroup>
    {
        public WorkflowGroupValidator()
        {
            RuleFor(x => x.Name)
                .NotEmpty().WithMessage(General.NameIsEmpty);
        }
    }
}
