// Stand-in for Enable.Design.Workflow's step types: a workflow step with its state and its approvers.
namespace Enable.Design.Workflow;

public record WorkflowStep(string Name, WorkflowStepState State, IEnumerable<WorkflowStepUser> Users);

public record WorkflowStepUser(string Name, WorkflowStepUserApprovalState State);

public enum WorkflowStepState
{
    Completed,
    Active,
    Queried,
    Future,
    Approved,
    Pending,
    PendingEdit,
    Unvisited
}

public enum WorkflowStepUserApprovalState
{
    Approved,
    Pending,
    NotApproved
}
