/*
 * Defines the read request for one workflow group and the editable group model. The request is
 * answered with its own nested WorkflowGroup record, which carries the group's Id, its user Guids
 * and an AssignedToWorkflow flag. The top-level WorkflowGroup class carries a TenantId instead,
 * and it is the type that SaveWorkflowGroupRequest sends.
 */
using System;
using System.Collections.Generic;
using ClaimsManagement.Languages.General;
using FluentValidation;
using MediatR;

namespace ClaimsManagement.Shared.Features.Workflow.ManageWorkflowGroup
{
    public record GetWorkflowGroupRequest(Guid WorkflowGroupId) : IRequest<Result<GetWorkflowGroupRequest.WorkflowGroup>>
    {
        private const string RouteTemplateParameter = "{workflowGroupId}";
        public const string RouteTemplate = $"api/workflow/groups/{RouteTemplateParameter}";

        public static string GetRoute(string workflowGroupId) =>
            RouteTemplate.Replace(RouteTemplateParameter, workflowGroupId);

        /// <summary>
        /// Inside this record, the name WorkflowGroup refers to this nested record, not to the
        /// top-level class below.
        /// </summary>
        public record WorkflowGroup(string Name, Guid Id, IEnumerable<Guid> Users, bool AssignedToWorkflow);
    }

    public class WorkflowGroup
    {
        public WorkflowGroup(string name, Guid tenantId, IEnumerable<Guid> users)
        {
            Name = name;
            TenantId = tenantId;
            Users = users;
        }

        public string Name { get; set; }
        public Guid TenantId { get; set; }
        public IEnumerable<Guid> Users { get; set; }

        public class WorkflowGroupValidator : AbstractValidator<WorkflowGroup>
        {
            public WorkflowGroupValidator()
            {
                RuleFor(x => x.Name)
                    .NotEmpty().WithMessage(General.NameIsEmpty);
            }
        }
        
        /// <summary>
        /// Returns a new instance on each access, with an empty name, a Guid.Empty tenant and no
        /// users.
        /// </summary>
        public static WorkflowGroup DefaultWorkflowGroup => new WorkflowGroup(string.Empty, Guid.Empty, []);
    }
}
