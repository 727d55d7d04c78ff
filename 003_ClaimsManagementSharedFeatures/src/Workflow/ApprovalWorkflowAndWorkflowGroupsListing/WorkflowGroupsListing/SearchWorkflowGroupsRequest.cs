/*
 * Describes a MediatR request that searches workflow groups by a term, answering with each group's
 * id, name and user count inside a Result.
 */
using MediatR;

namespace ClaimsManagement.Shared.Features.Workflow.ApprovalWorkflowAndWorkflowGroupsListing.WorkflowGroupsListing;
public record SearchWorkflowGroupsRequest(string SearchTerm) : IRequest<Result<SearchWorkflowGroupsRequest.WorkflowGroup[]>>
{
    public record WorkflowGroup(Guid Id, string Name, int NumberOfUsers);
    public const string RouteTemplate = "api/workflow/groups";
}
