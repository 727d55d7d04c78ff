/*
 * Tests the approval workflow and workflow group validators for both create and manage. The local
 * Step helpers build a step whose group has Guid.Empty and the same name as the step. This lets
 * the group placeholder text be fed in as a step name. Expected property paths show errors nested
 * under ApprovalWorkflow, with steps reported by index in list order.
 */
using ClaimsManagement.Languages.Features.Workflow;
using ClaimsManagement.Languages.General;
using Create = ClaimsManagement.Shared.Features.Workflow.CreateApprovalWorkflow;
using Group = ClaimsManagement.Shared.Features.Workflow.CreateWorkflowGroup;
using Manage = ClaimsManagement.Shared.Features.Workflow.ManageApprovalWorkflow;
using SaveGroup = ClaimsManagement.Shared.Features.Workflow.ManageWorkflowGroup;

namespace ClaimsManagement.Tests.Shared;

public class WorkflowValidatorsTests
{
    [Fact]
    public void A_new_workflow_needs_a_name_and_every_step_a_name_other_than_the_group_placeholder()
    {
        // The group name mirrors the step name and its id is Guid.Empty; only the step name is
        // under test.
        Create.ApprovalWorkflowStep Step(string name) => new(name, new Create.ApprovalWorkflowStepWorkflowGroup(Guid.Empty, name), false, false);
        var validator = new Create.CreateApprovalWorkflowRequestValidator();

        var result = validator.Validate(new Create.CreateApprovalWorkflowRequest(
            new Create.ApprovalWorkflow("", [Step("Draft"), Step(""), Step(WorkflowShared.SelectWorkflowGroup)])));

        // Errors come in order: the workflow name first, then the failing steps by index, with
        // "Draft" at index 0 absent.
        Assert.Equal(["ApprovalWorkflow.Name", "ApprovalWorkflow.Steps[1].Name", "ApprovalWorkflow.Steps[2].Name"], result.Errors.Select(e => e.PropertyName));
        // The placeholder step gets the same NameIsEmpty message as the empty one, not a separate
        // message.
        Assert.All(result.Errors, e => Assert.Equal(General.NameIsEmpty, e.ErrorMessage));
        // A single named step is enough for a valid workflow.
        Assert.True(validator.Validate(new Create.CreateApprovalWorkflowRequest(new Create.ApprovalWorkflow("Two step", [Step("Draft")]))).IsValid);
    }

    [Fact]
    public void An_updated_workflow_is_refused_for_an_empty_step_name_and_for_the_group_placeholder()
    {
        Manage.ApprovalWorkflowStep Step(string name) => new(name, new Manage.ApprovalWorkflowStepWorkflowGroup(Guid.Empty, name), false, false);
        // This validator from the Manage namespace is the one applied to
        // UpdateApprovalWorkflowRequest.
        var validator = new Manage.CreateApprovalWorkflowRequestValidator();

        var result = validator.Validate(new Manage.UpdateApprovalWorkflowRequest(Guid.NewGuid(),
            new Manage.ApprovalWorkflow("", [Step(""), Step(WorkflowShared.SelectWorkflowGroup)])));

        // Here both steps fail, so indices 0 and 1 are reported; only paths are checked, not
        // messages.
        Assert.Equal(["ApprovalWorkflow.Name", "ApprovalWorkflow.Steps[0].Name", "ApprovalWorkflow.Steps[1].Name"], result.Errors.Select(e => e.PropertyName));
    }

    [Fact]
    public void A_workflow_group_needs_a_name_on_create_and_on_save()
    {
        // A name of one space is refused on create like an empty name on save. Guid.Empty and an
        // empty member list raise no error of their own, since only one error is expected.
        var onCreate = new Group.CreateWorkflowGroupRequest(new Group.WorkflowGroup(" ", Guid.Empty, []));
        var onSave = new SaveGroup.SaveWorkflowGroupRequest(new SaveGroup.WorkflowGroup("", Guid.Empty, []), Guid.NewGuid());

        // Assert.Single requires that the name is the only rule broken by these requests.
        Assert.Equal(General.NameIsEmpty, Assert.Single(new Group.CreateWorkflowGroupRequestValidator().Validate(onCreate).Errors).ErrorMessage);
        Assert.Equal(General.NameIsEmpty, Assert.Single(new SaveGroup.SaveWorkflowGroupRequestValidator().Validate(onSave).Errors).ErrorMessage);
    }
}
