using MediatR;

namespace ClaimsManagement.Shared.Features.Workflow.ManageApprovalWorkflow;

/// <summary>
/// A request to check for duplicate approval workflow names on update
/// </summary>
public record CheckDuplicateApprovalWorkflowNamesOnUpdateRequest(Guid CurrentApprovalWorkflowId, string WorkflowGroupName) : IRequest<Result<bool>>
{
    /// <summary>
    /// The route has no placeholder, so the workflow id and group name are not part of this path.
    /// </summary>
    public const string RouteTemplate = "api/workflow/check-duplicate-names-on-update";
}
