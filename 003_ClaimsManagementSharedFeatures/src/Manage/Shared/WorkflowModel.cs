/*
 * Describes an approval workflow: a workflow holds its steps and the id of the current step, and
 * each step names who acts on it through lead collaborators, a user group, tenant admins or
 * approver ids. Each step constructor sets the kind flags itself, so the overload a caller picks
 * decides whether a step is a collaborator step, a group step or a trading partner standing step.
 */
using System.Text.Json.Serialization;

namespace ClaimsManagement.Shared.Features.Manage.Shared;

public class WorkflowModel
{
	/// <summary>
	/// Every property starts null, for serializers or object initializers to fill in later.
	/// </summary>
	public WorkflowModel()
	{
	}

	public WorkflowModel(Guid? id, IEnumerable<WorkflowStep> steps, Guid currentStepId)
	{
		Id = id;
		Steps = steps;
		CurrentStepId = currentStepId;
	}

	/// <summary>
	/// CurrentStepId stays null here, so no step is marked current.
	/// </summary>
	public WorkflowModel(Guid id, string name, IEnumerable<WorkflowStep> steps)
	{
		Id = id;
		Name = name;
		Steps = steps;
	}

	public WorkflowModel(Guid? id, string name, Guid currentStepId, IEnumerable<WorkflowStep> steps)
	{
		Id = id;
		Name = name;
		CurrentStepId = currentStepId;
		Steps = steps;
	}

	public Guid? Id { get; set; }
	public string? Name { get; set; }

	public Guid? CurrentStepId { get; set; }
	public IEnumerable<WorkflowStep>? Steps { get; set; }
}

public class WorkflowStep
{
	/// <summary>
	/// System.Text.Json uses this overload, so a deserialized step takes IsCollaboratorStep from
	/// the data instead of the fixed value the other overloads set.
	/// </summary>
	[JsonConstructor]
	public WorkflowStep(
		Guid id,
		string name,
		IEnumerable<WorkflowUser>? leadCollaborators,
		IEnumerable<Guid>? approvers,
		WorkflowStepWorkflowGroup? workflowGroup,
		bool isCollaboratorStep)
	{
		Id = id;
		Name = name;
		Approvers = approvers;
		WorkflowGroup = workflowGroup;
		LeadCollaborators = leadCollaborators;
		IsCollaboratorStep = isCollaboratorStep;
	}

	public WorkflowStep(Guid id, string name, IEnumerable<WorkflowUser>? leadCollaborators, IEnumerable<Guid> approvers)
	{
		Id = id;
		Name = name;
		Approvers = approvers;
		LeadCollaborators = leadCollaborators;
		IsCollaboratorStep = true;
	}

	/// <summary>
	/// This makes a group-based step: LeadCollaborators stays null and IsCollaboratorStep is false.
	/// </summary>
	public WorkflowStep(
		Guid id,
		string name,
		WorkflowStepWorkflowGroup workflowGroup,
		IEnumerable<Guid> approvers)
	{
		Id = id;
		Name = name;
		WorkflowGroup = workflowGroup;
		Approvers = approvers;
		IsCollaboratorStep = false;
	}

	/// <summary>
	/// Only this overload sets IsTradingPartnerStandingStep or TenantAdmins; IsCollaboratorStep
	/// stays false and WorkflowGroup stays null.
	/// </summary>
	public WorkflowStep(
		Guid id,
		string name,
		IEnumerable<WorkflowUser>? tenantAdmins,
		IEnumerable<Guid> approvers,
		bool wasAddedUsingClaimsCalculatedUpdater)
	{
		Id = id;
		Name = name;
		Approvers = approvers;
		IsTradingPartnerStandingStep = true;
		WasAddedUsingClaimsCalculatedUpdater = wasAddedUsingClaimsCalculatedUpdater;
		TenantAdmins = tenantAdmins;
	}

	public Guid Id { get; set; }
	public string Name { get; set; }
	public WorkflowStepWorkflowGroup? WorkflowGroup { get; set; }
	public IEnumerable<Guid>? Approvers { get; set; }
	public IEnumerable<WorkflowUser>? LeadCollaborators { get; set; }
	public bool IsCollaboratorStep { get; set; }
	public bool IsTradingPartnerStandingStep { get; set; }
	public bool WasAddedUsingClaimsCalculatedUpdater { get; set; }
	public IEnumerable<WorkflowUser>? TenantAdmins { get; set; }
}

public class WorkflowStepWorkflowGroup
{
	public WorkflowStepWorkflowGroup(Guid id, List<WorkflowUser> users, string name)
	{
		Id = id;
		Name = name;
		Users = users;
	}

	public Guid Id { get; set; }
	public string Name { get; set; }
	public List<WorkflowUser> Users { get; set; }
}

public class WorkflowUser
{
	public WorkflowUser(Guid id, string name)
	{
		Id = id;
		Name = name;
	}

	public Guid Id { get; set; }
	public string Name { get; set; }
}
