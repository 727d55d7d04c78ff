/*
 * Save request that sends the editable WorkflowGroup together with its id and is answered with a
 * Result<Guid>. Its validator applies the group's name rule to the payload.
 */
using System;
using FluentValidation;
using MediatR;

namespace ClaimsManagement.Shared.Features.Workflow.ManageWorkflowGroup
{
    public record SaveWorkflowGroupRequest(WorkflowGroup WorkflowGroup, Guid WorkflowGroupId) : IRequest<Result<Guid>>
    {
        private const string RouteTemplateParameter = "{workflowGroupId}";
        public const string RouteTemplate = $"api/workflow/groups/{RouteTemplateParameter}";

        /// <summary>
        /// Uses the same path as the get and delete requests and inserts the id as given.
        /// </summary>
        public static string GetRoute(string workflowGroupId) =>
            RouteTemplate.Replace(RouteTemplateParameter, workflowGroupId);
    }

    public class SaveWorkflowGroupRequestValidator : AbstractValidator<SaveWorkflowGroupRequest>
    {
        public SaveWorkflowGroupRequestValidator()
        {
            RuleFor(x => x.WorkflowGroup)
                .SetValidator(new WorkflowGroup.WorkflowGroupValidator());
        }
    }
}
