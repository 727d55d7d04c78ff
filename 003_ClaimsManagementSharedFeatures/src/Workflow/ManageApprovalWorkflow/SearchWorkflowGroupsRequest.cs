/*
 * Sends a search term for workflow groups through MediatR and gets back id-name pairs; GetRoute
 * carries the term in the query string.
 */
using MediatR;
using System.Web;

namespace ClaimsManagement.Shared.Features.Workflow.ManageApprovalWorkflow;

/// <summary>
/// Search for workflow groups by name
/// </summary>
public record SearchWorkflowGroupsRequest(string SearchTerm) : IRequest<Result<SearchWorkflowGroupsRequest.WorkflowGroup[]>>
{
    public const string RouteTemplate = "api/workflow/manage/groups";
    /// <summary>
    /// UrlEncode turns a term like "a b" into "a+b".
    /// </summary>
    public static string GetRoute(string searchTerm) => $"{RouteTemplate}?searchTerm={HttpUtility.UrlEncode(searchTerm)}";

    public record WorkflowGroup(Guid Id, string Name);
}
