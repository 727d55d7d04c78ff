/*
 * MediatR request that searches users within one workflow group, and builds the client URL for
 * that search.
 */
using MediatR;
using System.Web;

namespace ClaimsManagement.Shared.Features.Workflow.ManageApprovalWorkflow;

public record SearchWorkflowGroupUsersRequest(Guid WorkflowGroupId, string SearchTerm) : IRequest<Result<SearchWorkflowGroupUsersRequest.User[]>>
{
    public const string RouteTemplate = "api/workflow/manage/group/{workflowGroupId}/users";
    public const string RouteTemplateParameter = "{workflowGroupId}";

    /// <summary>
    /// Puts the id into the path unencoded and URL-encodes only the search term, so id "abc" and
    /// term "a b" give "api/workflow/manage/group/abc/users?searchTerm=a+b".
    /// </summary>
    public static string GetRoute(string workflowGroupId, string searchTerm) =>
        RouteTemplate.Replace(RouteTemplateParameter, workflowGroupId) + "?searchTerm=" + HttpUtility.UrlEncode(searchTerm);

    public record User(Guid Id, string Name, string Email);
}
