/*
 * MediatR request asking whether a proposed workflow group name already exists, with the boolean
 * result carrying the answer.
 */
using MediatR;

namespace ClaimsManagement.Shared.Features.Workflow.CreateWorkflowGroup;

public record CheckDuplicateWorkflowGroupNamesOnCreateRequest(string WorkflowGroupName) : IRequest<Result<bool>>
{
    public const string RouteTemplate = "api/workflow/groups/check-duplicate-names-on-create";
}
