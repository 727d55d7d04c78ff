/*
 * Pairs a workflow group's Guid identifier with its display name, for use by an approval step.
 */
namespace ClaimsManagement.Shared.Features.Workflow.CreateApprovalWorkflow;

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
