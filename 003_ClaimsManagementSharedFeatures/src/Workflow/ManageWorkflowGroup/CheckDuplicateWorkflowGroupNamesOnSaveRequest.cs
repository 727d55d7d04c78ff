/*
 * MediatR request that carries a group name and id, is answered with a Result<bool> and uses the
 * fixed route below.
 */
using System;
using MediatR;

namespace ClaimsManagement.Shared.Features.Workflow.ManageWorkflowGroup
{
    public record CheckDuplicateWorkflowGroupNamesOnSaveRequest(string WorkflowGroupName, Guid WorkflowGroupId) : IRequest<Result<bool>>
    {
        public const string RouteTemplate = "api/workflow/groups/manage/check-duplicate-names";
    }
}
