/*
 * Defines a request that searches the users of one workflow group by a term, and builds the URL a
 * client calls for it.
 */
using System.Web;
using MediatR;

namespace ClaimsManagement.Shared.Features.Workflow.CreateApprovalWorkflow;
public record SearchWorkflowGroupUsersRequest(Guid WorkflowGroupId, string SearchTerm) : IRequest<Result<SearchWorkflowGroupUsersRequest.User[]>>
{
    public record User(Guid Id, string Name, string Email);
    public const string RouteTemplate = "api/workflow/create/group/{workflowGroupId}/users";
    public const string RouteTemplateParameter = "{workflowGroupId}";

    /// <summary>
    /// Puts the group id in place of the route placeholder and appends the URL-encoded term. For
    /// example, id "abc" and term "a b" give "api/workflow/create/group/abc/users?searchTerm=a+b".
    /// </summary>
    public static string GetRoute(string workflowGroupId, string searchTerm) => RouteTemplate.Replace(RouteTemplateParameter, workflowGroupId)
        + $"?searchTerm={HttpUtility.UrlEncode(searchTerm)}";
}
