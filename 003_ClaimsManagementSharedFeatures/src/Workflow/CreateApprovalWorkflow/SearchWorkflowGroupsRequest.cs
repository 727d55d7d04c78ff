/*
 * Defines a request that searches workflow groups during workflow creation, where each result
 * carries only an id and name, and builds its query URL.
 */
using System.Web;
using MediatR;

namespace ClaimsManagement.Shared.Features.Workflow.CreateApprovalWorkflow;
public record SearchWorkflowGroupsRequest(string SearchTerm) : IRequest<Result<SearchWorkflowGroupsRequest.WorkflowGroup[]>>
{
    public record WorkflowGroup(Guid Id, string Name);
    public const string RouteTemplate = "api/workflow/create/groups";
    /// <summary>
    /// The term is URL-encoded so symbols stay intact in the query string, e.g. "a&amp;b" becomes
    /// "a%26b".
    /// </summary>
    public static string GetRoute(string searchTerm) => $"{RouteTemplate}?searchTerm={HttpUtility.UrlEncode(searchTerm)}";
}
