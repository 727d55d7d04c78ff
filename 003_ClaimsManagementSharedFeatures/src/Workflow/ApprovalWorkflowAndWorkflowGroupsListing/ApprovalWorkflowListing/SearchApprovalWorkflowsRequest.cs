/*
 * Describes a MediatR request that searches approval workflows by a term, answering with each
 * workflow's id, name and step count inside a Result.
 */
using MediatR;

namespace ClaimsManagement.Shared.Features.Workflow.ApprovalWorkflowAndWorkflowGroupsListing.ApprovalWorkflowListing;
public record SearchApprovalWorkflowsRequest(string SearchTerm) : IRequest<Result<SearchApprovalWorkflowsRequest.ApprovalWorkflow[]>>
{
    public record ApprovalWorkflow(Guid Id, string Name, int NumberOfSteps);
    public const string RouteTemplate = "api/workflows/approval-workflows";
}
