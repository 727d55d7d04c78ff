// Stands in for the backend's approval-workflow API: approval workflows and the workflow groups that approve their steps.
using ClaimsManagement.Languages.Features.Workflow;
using ClaimsManagement.Server.Endpoints.Shared;
using ClaimsManagement.Server.Store;
using ClaimsManagement.Shared.Features.Workflow.CreateApprovalWorkflow;
using ClaimsManagement.Shared.Features.Workflow.CreateWorkflowGroup;
using ClaimsManagement.Shared.Features.Workflow.ManageApprovalWorkflow;
using ClaimsManagement.Shared.Features.Workflow.ManageWorkflowGroup;
using CreateUsers = ClaimsManagement.Shared.Features.Workflow.CreateWorkflowGroup.SearchUsersRequest;
using GroupListing = ClaimsManagement.Shared.Features.Workflow.ApprovalWorkflowAndWorkflowGroupsListing.WorkflowGroupsListing.SearchWorkflowGroupsRequest;
using ManageUsers = ClaimsManagement.Shared.Features.Workflow.ManageWorkflowGroup.SearchUsersRequest;
using StepGroupsOnCreate = ClaimsManagement.Shared.Features.Workflow.CreateApprovalWorkflow.SearchWorkflowGroupsRequest;
using StepGroupsOnManage = ClaimsManagement.Shared.Features.Workflow.ManageApprovalWorkflow.SearchWorkflowGroupsRequest;
using StepUsersOnCreate = ClaimsManagement.Shared.Features.Workflow.CreateApprovalWorkflow.SearchWorkflowGroupUsersRequest;
using StepUsersOnManage = ClaimsManagement.Shared.Features.Workflow.ManageApprovalWorkflow.SearchWorkflowGroupUsersRequest;
using UpdatedWorkflow = ClaimsManagement.Shared.Features.Workflow.ManageApprovalWorkflow.ApprovalWorkflow;
using WorkflowListing = ClaimsManagement.Shared.Features.Workflow.ApprovalWorkflowAndWorkflowGroupsListing.ApprovalWorkflowListing.SearchApprovalWorkflowsRequest;

namespace ClaimsManagement.Server.Endpoints;

/// <summary>
/// Admin-only. A workflow's Steps[0] is its draft step; a step is approved by its workflow group,
/// or by lead collaborators when it is the collaborator step (no group). Group names are unique in
/// the tenant (trimmed, case-insensitive); groups hold internal users (not collaborators); a group
/// that a workflow step uses (a workflow template's, or a running claim's/settlement's) is
/// "assigned" and cannot be deleted (409). A workflow a settings-hierarchy node selects cannot be
/// deleted (409) either. Literal segments (create, users, manage, check-…) win over the
/// {id:guid} routes.
/// </summary>
public static class WorkflowEndpoints
{
    public static RouteGroupBuilder MapWorkflowEndpoints(this RouteGroupBuilder api)
    {
        api.MapPost("workflows/approval-workflows", (WorkflowListing request, ApiContext caller, InMemoryStore store)
            => ApiResults.Ok(store.Read(data => WorkflowsOf(data, caller.Tenant)
                .Where(w => SharedEndpoints.NameMatches(w.Name, request.SearchTerm))
                .OrderBy(w => w.Name)
                .Select(w => new WorkflowListing.ApprovalWorkflow(w.Id, w.Name, w.Steps.Count))
                .ToArray())))
            .RequireTenantAdmin();

        var workflow = api.MapGroup("workflow");
        workflow.RequireTenantAdmin();

        // Approval workflows.
        workflow.MapGet("create/groups", (string? searchTerm, ApiContext caller, InMemoryStore store)
            => ApiResults.Ok(store.Read(data => GroupsMatching(data, caller.Tenant, searchTerm)
                .Select(g => new StepGroupsOnCreate.WorkflowGroup(g.Id, g.Name))
                .ToArray())));

        workflow.MapGet("manage/groups", (string? searchTerm, ApiContext caller, InMemoryStore store)
            => ApiResults.Ok(store.Read(data => GroupsMatching(data, caller.Tenant, searchTerm)
                .Select(g => new StepGroupsOnManage.WorkflowGroup(g.Id, g.Name))
                .ToArray())));

        workflow.MapGet("create/group/{workflowGroupId:guid}/users", (Guid workflowGroupId, string? searchTerm, ApiContext caller, InMemoryStore store)
            => store.Read(data => GroupMembers(data, caller.Tenant, workflowGroupId, searchTerm)) is { } members
                ? ApiResults.Ok(members.Select(u => new StepUsersOnCreate.User(u.Key, u.Name, u.Email)).ToArray())
                : ApiResults.Fail<StepUsersOnCreate.User[]>(StatusCodes.Status404NotFound));

        workflow.MapGet("manage/group/{workflowGroupId:guid}/users", (Guid workflowGroupId, string? searchTerm, ApiContext caller, InMemoryStore store)
            => store.Read(data => GroupMembers(data, caller.Tenant, workflowGroupId, searchTerm)) is { } members
                ? ApiResults.Ok(members.Select(u => new StepUsersOnManage.User(u.Key, u.Name, u.Email)).ToArray())
                : ApiResults.Fail<StepUsersOnManage.User[]>(StatusCodes.Status404NotFound));

        workflow.MapPost("create", (CreateApprovalWorkflowRequest request, ApiContext caller, InMemoryStore store) =>
        {
            var body = request.ApprovalWorkflow;
            if (body is null || !new ClaimsManagement.Shared.Features.Workflow.CreateApprovalWorkflow.CreateApprovalWorkflowRequestValidator().Validate(request).IsValid)
            {
                return ApiResults.Fail<Guid>(StatusCodes.Status400BadRequest);
            }

            return store.Write(data =>
            {
                var steps = ToSteps(data, caller.Tenant, body.Steps?.Select(s => (s.Name, s.WorkflowGroup?.Id, s.IsCollaboratorStep, s.IsTradingPartnerStandingStep)), []);
                if (steps is null)
                {
                    return ApiResults.Fail<Guid>(StatusCodes.Status400BadRequest);
                }

                var entity = new ApprovalWorkflowEntity
                {
                    Id = Guid.NewGuid(),
                    TenantKey = caller.Tenant,
                    Name = body.Name.Trim(),
                    IsActive = body.IsActive,
                    IsDefault = body.IsDefault,
                    Steps = steps,
                };
                if (entity.IsDefault)
                {
                    WorkflowsOf(data, caller.Tenant).ToList().ForEach(w => w.IsDefault = false);
                }

                data.ApprovalWorkflows.Add(entity);
                return ApiResults.Ok(entity.Id);
            });
        });

        workflow.MapGet("{approvalWorkflowId:guid}", (Guid approvalWorkflowId, ApiContext caller, InMemoryStore store) => store.Read(data =>
            data.FindApprovalWorkflow(caller.Tenant, approvalWorkflowId) is { } found
                ? ApiResults.Ok(new GetApprovalWorkflowRequest.ApprovalWorkflow(
                    found.Id,
                    found.Name,
                    found.Steps.Select(s => new GetApprovalWorkflowRequest.ApprovalWorkflowStep(s.Name, s.Id, StepGroup(data, caller.Tenant, s)!, s.IsCollaboratorStep, s.IsTradingPartnerStandingStep)).ToArray()))
                : ApiResults.Fail<GetApprovalWorkflowRequest.ApprovalWorkflow>(StatusCodes.Status404NotFound)));

        // Status only: replaces name and steps; steps keep their ids by position.
        workflow.MapPut("{approvalWorkflowId:guid}", (Guid approvalWorkflowId, UpdateApprovalWorkflowRequest request, ApiContext caller, InMemoryStore store) =>
        {
            UpdatedWorkflow? body = request.ApprovalWorkflow;
            if (body is null || !new ClaimsManagement.Shared.Features.Workflow.ManageApprovalWorkflow.CreateApprovalWorkflowRequestValidator().Validate(request).IsValid)
            {
                return ApiResults.Status(StatusCodes.Status400BadRequest);
            }

            return store.Write(data =>
            {
                if (data.FindApprovalWorkflow(caller.Tenant, approvalWorkflowId) is not { } found)
                {
                    return ApiResults.Status(StatusCodes.Status404NotFound);
                }

                var steps = ToSteps(data, caller.Tenant, body.Steps?.Select(s => (s.Name, s.WorkflowGroup?.Id, s.IsCollaboratorStep, s.IsTradingPartnerStandingStep)), found.Steps);
                if (steps is null)
                {
                    return ApiResults.Status(StatusCodes.Status400BadRequest);
                }

                found.Name = body.Name.Trim();
                found.Steps = steps;
                return ApiResults.Done();
            });
        });

        workflow.MapDelete("{approvalWorkflowId:guid}", (Guid approvalWorkflowId, ApiContext caller, InMemoryStore store) => store.Write(data =>
        {
            if (data.FindApprovalWorkflow(caller.Tenant, approvalWorkflowId) is not { } found)
            {
                return ApiResults.Status(StatusCodes.Status404NotFound);
            }

            if (data.SettingsNodes.Any(n => n.TenantKey == caller.Tenant && n.Workflow == found.Id))
            {
                return ApiResults.Status(StatusCodes.Status409Conflict);
            }

            data.ApprovalWorkflows.Remove(found);
            return ApiResults.Done();
        }));

        // Workflow groups.
        workflow.MapPost("groups", (GroupListing request, ApiContext caller, InMemoryStore store)
            => ApiResults.Ok(store.Read(data => GroupsMatching(data, caller.Tenant, request.SearchTerm)
                .Select(g => new GroupListing.WorkflowGroup(g.Id, g.Name, g.Users.Count))
                .ToArray())));

        workflow.MapPost("groups/check-duplicate-names-on-create", (CheckDuplicateWorkflowGroupNamesOnCreateRequest request, ApiContext caller, InMemoryStore store)
            => ApiResults.Ok(store.Read(data => NameTaken(data, caller.Tenant, request.WorkflowGroupName, exceptId: null))));

        workflow.MapPost("groups/manage/check-duplicate-names", (CheckDuplicateWorkflowGroupNamesOnSaveRequest request, ApiContext caller, InMemoryStore store)
            => ApiResults.Ok(store.Read(data => NameTaken(data, caller.Tenant, request.WorkflowGroupName, request.WorkflowGroupId))));

        workflow.MapPost("groups/create/users", (CreateUsers request, ApiContext caller, InMemoryStore store)
            => ApiResults.Ok(store.Read(data => InternalUsersMatching(data, caller.Tenant, request.SearchTerm)
                .Select(u => new CreateUsers.User(u.Key, u.Name, u.Email))
                .ToArray())));

        workflow.MapGet("groups/users", (string? searchTerm, ApiContext caller, InMemoryStore store)
            => ApiResults.Ok(store.Read(data => InternalUsersMatching(data, caller.Tenant, searchTerm)
                .Select(u => new ManageUsers.User(u.Key, u.Name, u.Email))
                .ToArray())));

        workflow.MapPost("groups/create", (CreateWorkflowGroupRequest request, ApiContext caller, InMemoryStore store) =>
        {
            var body = request.WorkflowGroup;
            if (body is null || !new CreateWorkflowGroupRequestValidator().Validate(request).IsValid)
            {
                return ApiResults.Fail<Guid>(StatusCodes.Status400BadRequest);
            }

            return store.Write(data =>
            {
                if (SaveProblem(data, caller.Tenant, body.Name, body.Users, exceptId: null) is { } problem)
                {
                    return ApiResults.Fail<Guid>(problem);
                }

                var group = new WorkflowGroupEntity
                {
                    Id = Guid.NewGuid(),
                    TenantKey = caller.Tenant,
                    Name = body.Name.Trim(),
                    Users = body.Users.Distinct().ToList(),
                };
                data.WorkflowGroups.Add(group);
                return ApiResults.Ok(group.Id);
            });
        });

        workflow.MapGet("groups/{workflowGroupId:guid}", (Guid workflowGroupId, ApiContext caller, InMemoryStore store) => store.Read(data =>
            data.FindWorkflowGroup(caller.Tenant, workflowGroupId) is { } group
                ? ApiResults.Ok(new GetWorkflowGroupRequest.WorkflowGroup(group.Name, group.Id, group.Users.ToArray(), IsAssigned(data, group)))
                : ApiResults.Fail<GetWorkflowGroupRequest.WorkflowGroup>(StatusCodes.Status404NotFound)));

        workflow.MapPut("groups/{workflowGroupId:guid}", (Guid workflowGroupId, SaveWorkflowGroupRequest request, ApiContext caller, InMemoryStore store) =>
        {
            var body = request.WorkflowGroup;
            if (body is null || !new SaveWorkflowGroupRequestValidator().Validate(request).IsValid)
            {
                return ApiResults.Fail<Guid>(StatusCodes.Status400BadRequest);
            }

            return store.Write(data =>
            {
                if (data.FindWorkflowGroup(caller.Tenant, workflowGroupId) is not { } group)
                {
                    return ApiResults.Fail<Guid>(StatusCodes.Status404NotFound);
                }

                if (SaveProblem(data, caller.Tenant, body.Name, body.Users, exceptId: group.Id) is { } problem)
                {
                    return ApiResults.Fail<Guid>(problem);
                }

                group.Name = body.Name.Trim();
                group.Users = body.Users.Distinct().ToList();
                return ApiResults.Ok(group.Id);
            });
        });

        workflow.MapDelete("groups/{workflowGroupId:guid}", (Guid workflowGroupId, ApiContext caller, InMemoryStore store) => store.Write(data =>
        {
            if (data.FindWorkflowGroup(caller.Tenant, workflowGroupId) is not { } group)
            {
                return ApiResults.Status(StatusCodes.Status404NotFound);
            }

            if (IsAssigned(data, group))
            {
                return ApiResults.Status(StatusCodes.Status409Conflict);
            }

            data.WorkflowGroups.Remove(group);
            return ApiResults.Done();
        }));

        return api;
    }

    private static IEnumerable<ApprovalWorkflowEntity> WorkflowsOf(StoreData data, Guid tenantKey)
        => data.ApprovalWorkflows.Where(w => w.TenantKey == tenantKey);

    private static IEnumerable<WorkflowGroupEntity> GroupsMatching(StoreData data, Guid tenantKey, string? searchTerm)
        => data.WorkflowGroups
            .Where(g => g.TenantKey == tenantKey && SharedEndpoints.NameMatches(g.Name, searchTerm))
            .OrderBy(g => g.Name);

    /// <summary>Members of the group whose name or email matches; null when the group is not the tenant's.</summary>
    private static UserEntity[]? GroupMembers(StoreData data, Guid tenantKey, Guid groupId, string? searchTerm)
        => data.FindWorkflowGroup(tenantKey, groupId) is { } group
            ? group.Users
                .Select(data.FindUser)
                .OfType<UserEntity>()
                .Where(u => UserMatches(u, searchTerm))
                .OrderBy(u => u.Name)
                .ToArray()
            : null;

    /// <summary>Users of the tenant who may be in a workflow group (everyone but collaborators).</summary>
    private static IEnumerable<UserEntity> InternalUsersMatching(StoreData data, Guid tenantKey, string? searchTerm)
        => data.UsersOfTenant(tenantKey)
            .Where(u => data.UserTypeIn(u.Key, tenantKey)?.IsInternal() == true && UserMatches(u, searchTerm))
            .OrderBy(u => u.Name);

    public static bool UserMatches(UserEntity user, string? searchTerm)
        => SharedEndpoints.NameMatches(user.Name, searchTerm) || SharedEndpoints.NameMatches(user.Email, searchTerm);

    private static bool NameTaken(StoreData data, Guid tenantKey, string? name, Guid? exceptId)
        => data.WorkflowGroups.Any(g => g.TenantKey == tenantKey
            && g.Id != exceptId
            && string.Equals(g.Name.Trim(), name?.Trim(), StringComparison.OrdinalIgnoreCase));

    /// <summary>409 for a name another group has, 400 for a member who is not an internal user of the tenant; null when fine.</summary>
    private static int? SaveProblem(StoreData data, Guid tenantKey, string name, IEnumerable<Guid>? users, Guid? exceptId)
    {
        if (NameTaken(data, tenantKey, name, exceptId))
        {
            return StatusCodes.Status409Conflict;
        }

        return (users ?? []).All(u => data.UserTypeIn(u, tenantKey)?.IsInternal() == true) ? null : StatusCodes.Status400BadRequest;
    }

    /// <summary>Used by a step of a workflow template, or of a workflow running on a live claim/settlement.</summary>
    private static bool IsAssigned(StoreData data, WorkflowGroupEntity group)
        => WorkflowsOf(data, group.TenantKey).Any(w => w.Steps.Any(s => s.WorkflowGroupId == group.Id))
            || data.ClaimsAndSettlements.Any(c => c.TenantKey == group.TenantKey
                && c.DeletedOn is null
                && c.Workflow?.Steps.Any(s => s.WorkflowGroupId == group.Id) == true);

    /// <summary>
    /// Steps from the request: at least one (the draft step); a collaborator step has no group; an
    /// empty group id is the editor's "select a group" placeholder (no group); any other id must be
    /// a group of the tenant. Ids are kept by position from previous. Null when invalid.
    /// </summary>
    private static List<ApprovalWorkflowStepEntity>? ToSteps(
        StoreData data,
        Guid tenantKey,
        IEnumerable<(string Name, Guid? GroupId, bool IsCollaboratorStep, bool IsTradingPartnerStandingStep)>? steps,
        List<ApprovalWorkflowStepEntity> previous)
    {
        var result = new List<ApprovalWorkflowStepEntity>();
        foreach (var (step, index) in (steps ?? []).Select((s, i) => (s, i)))
        {
            var groupId = step.IsCollaboratorStep || step.GroupId == Guid.Empty ? null : step.GroupId;
            if (groupId is { } id && data.FindWorkflowGroup(tenantKey, id) is null)
            {
                return null;
            }

            result.Add(new ApprovalWorkflowStepEntity
            {
                Id = index < previous.Count ? previous[index].Id : Guid.NewGuid(),
                Name = step.Name.Trim(),
                WorkflowGroupId = groupId,
                IsCollaboratorStep = step.IsCollaboratorStep,
                IsTradingPartnerStandingStep = step.IsTradingPartnerStandingStep,
            });
        }

        // Step 0 is the draft step: it always exists and is never the collaborator step.
        return result.Count == 0 || result[0].IsCollaboratorStep || result.Count(s => s.IsCollaboratorStep) > 1 ? null : result;
    }

    /// <summary>
    /// The step's group for the editor: null on the collaborator step; the "select a group"
    /// placeholder (empty id) when a step has none, as the editor starts its own steps.
    /// </summary>
    private static GetApprovalWorkflowRequest.ApprovalWorkflowStepGroup? StepGroup(StoreData data, Guid tenantKey, ApprovalWorkflowStepEntity step)
        => step.IsCollaboratorStep
            ? null
            : step.WorkflowGroupId is { } id && data.FindWorkflowGroup(tenantKey, id) is { } group
                ? new GetApprovalWorkflowRequest.ApprovalWorkflowStepGroup(group.Id, group.Name)
                : new GetApprovalWorkflowRequest.ApprovalWorkflowStepGroup(Guid.Empty, WorkflowShared.SelectWorkflowGroup);
}
