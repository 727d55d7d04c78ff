/*
 * MediatR delete request for one group by id. GetRoute fills the {workflowGroupId} placeholder, so
 * "abc" yields "api/workflow/groups/abc" with no URL encoding.
 */
using System;
using MediatR;

namespace ClaimsManagement.Shared.Features.Workflow.ManageWorkflowGroup
{
    public record DeleteWorkflowGroupRequest(Guid WorkflowGroupId) : IRequest<Result>
    {
        private const string RouteTemplateParameter = "{workflowGroupId}";
        public const string RouteTemplate = $"api/workflow/groups/{RouteTemplateParameter}";

        public static string GetRoute(string workflowGroupId) =>
            RouteTemplate.Replace(RouteTemplateParameter, workflowGroupId);
    }
}
