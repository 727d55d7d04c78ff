// Stands in for the backend's approval-workflow engine on one claim/settlement: approve (draft, open step, on hold), query, continue, stop, adjust.
using ClaimsManagement.Server.Endpoints.Shared;
using ClaimsManagement.Server.Store;
using ClaimsManagement.Shared.Features.Manage.Shared;
using ClaimsManagement.Shared.Features.Manage.Shared.Workflow;
using ClaimsManagement.Shared.Features.Permissions;
using ClaimsManagement.Shared.Features.Shared;
using WorkflowComment = ClaimsManagement.Shared.Features.Manage.Shared.Workflow.Comment;

namespace ClaimsManagement.Server.Endpoints;

/// <summary>
/// The item's workflow instance is a copy of an approval workflow's steps. Status: Draft (first
/// step) → approve draft → Open, one approval per step moves to the next step, after the last
/// step ReadyToPost (posting required by the settings hierarchy) or Closed. Open → query →
/// Queried → continue → Open, or stop → back to the first step (Draft, OnHold for a
/// trading-partner standing step). Who approves a step: its workflow group's users; the item's
/// lead collaborators on the collaborator step; the tenant admins on the trading-partner
/// standing step; internal users with Write on the draft step.
/// </summary>
public static partial class ManageEndpoints
{
    private static void MapManageWorkflowEndpoints(this RouteGroupBuilder api)
    {
        api.MapPut("approve-draft-workflow-step/{id:guid}", (Guid id, ApproveDraftWorkflowStepRequest request, ApiContext caller, InMemoryStore store)
            => ApproveDraft(store, caller, id, request.CollaboratorIds ?? [])).RequireTenant();
        api.MapPut("approve-open-workflow-step/{id:guid}", (Guid id, ApiContext caller, InMemoryStore store)
            => ApproveStep(store, caller, id, onHold: false)).RequireTenant();
        api.MapPut("approve-on-hold-claim-or-settlement/{id:guid}", (Guid id, ApiContext caller, InMemoryStore store)
            => ApproveStep(store, caller, id, onHold: true)).RequireTenant();

        // Bare comment answers (no Result envelope), as the client reads them.
        api.MapPatch("query-claim-or-settlement/{id:guid}", (Guid id, QueryClaimOrSettlementRequest request, ApiContext caller, InMemoryStore store)
            => new QueryClaimOrSettlementRequest.QueryClaimRequestValidator().Validate(request).IsValid
                ? Query(store, caller, id, request.CommentText)
                : ApiResults.Status(StatusCodes.Status400BadRequest)).RequireTenant();
        api.MapPatch("continue-workflow/{id:guid}", (Guid id, ContinueWorkflowRequest request, ApiContext caller, InMemoryStore store)
            => new ContinueWorkflowRequest.ContinueWorkflowRequestValidator().Validate(request).IsValid
                ? Resolve(store, caller, id, request.CommentText, stop: false)
                : ApiResults.Status(StatusCodes.Status400BadRequest)).RequireTenant();
        api.MapPatch("stop-workflow/{id:guid}", (Guid id, StopWorkflowRequest request, ApiContext caller, InMemoryStore store)
            => new StopWorkflowRequest.StopWorkflowRequestValidator().Validate(request).IsValid
                ? Resolve(store, caller, id, request.CommentText, stop: true)
                : ApiResults.Status(StatusCodes.Status400BadRequest)).RequireTenant();

        api.MapPatch("adjust-claim-or-settlement/{id:guid}", (Guid id, AdjustClaimOrSettlementRequest request, ApiContext caller, InMemoryStore store)
            => Adjust(store, caller, id, request.AgreementValues ?? new Dictionary<string, decimal>(), request.CommentText)).RequireTenant();
    }

    /// <summary>
    /// The wire form of the item's workflow. Steps without a stored group (draft, trading-partner
    /// standing) carry a group of the users who may approve them, because the pages read a
    /// group's users on every step that is not the collaborator step.
    /// </summary>
    private static WorkflowModel? ToWorkflowModel(StoreData data, ClaimOrSettlementEntity item)
    {
        if (item.Workflow is not { Steps.Count: > 0 } workflow)
        {
            return null;
        }

        WorkflowUser User(Guid key) => new(key, UserName(data, key));
        var steps = workflow.Steps.Select(step =>
        {
            var users = StepUsers(data, item, step).Select(User).ToList();
            var group = step.WorkflowGroupId is { } groupId ? data.FindWorkflowGroup(item.TenantKey, groupId) : null;
            return new WorkflowStep(
                step.Id,
                step.Name,
                step.IsCollaboratorStep ? users : null,
                step.Approvers.ToList(),
                step.IsCollaboratorStep ? null : new WorkflowStepWorkflowGroup(group?.Id ?? step.Id, users, group?.Name ?? step.Name),
                step.IsCollaboratorStep)
            {
                IsTradingPartnerStandingStep = step.IsTradingPartnerStandingStep,
                WasAddedUsingClaimsCalculatedUpdater = step.WasAddedUsingClaimsCalculatedUpdater,
                TenantAdmins = step.IsTradingPartnerStandingStep ? users : null,
            };
        }).ToList();
        return new WorkflowModel(workflow.ApprovalWorkflowId, workflow.Name, CurrentStep(workflow).Id, steps);
    }

    private static WorkflowInstanceStepEntity CurrentStep(WorkflowInstanceEntity workflow)
        => workflow.Steps.FirstOrDefault(s => s.Id == workflow.CurrentStepId) ?? workflow.Steps[0];

    /// <summary>Users who may approve the step (see the class summary).</summary>
    private static IEnumerable<Guid> StepUsers(StoreData data, ClaimOrSettlementEntity item, WorkflowInstanceStepEntity step)
    {
        if (step.IsCollaboratorStep)
        {
            return item.CollaboratorIds;
        }

        if (step.WorkflowGroupId is { } groupId)
        {
            return data.FindWorkflowGroup(item.TenantKey, groupId)?.Users ?? [];
        }

        var members = data.UsersOfTenant(item.TenantKey);
        return step.IsTradingPartnerStandingStep
            ? members.Where(u => data.UserTypeIn(u.Key, item.TenantKey)?.IsAdmin() == true).Select(u => u.Key)
            : members.Where(u => data.UserTypeIn(u.Key, item.TenantKey)?.IsInternal() == true && data.AccessToItem(u.Key, item) == PermissionType.Write).Select(u => u.Key);
    }

    /// <summary>
    /// The approval workflow the settings hierarchy chooses for the item (most specific node with
    /// a workflow), else the tenant's active default.
    /// </summary>
    private static ApprovalWorkflowEntity? ApprovalWorkflowFor(StoreData data, ClaimOrSettlementEntity item)
        => (Setting(data, item, n => n.Workflow) is { } workflowId ? data.FindApprovalWorkflow(item.TenantKey, workflowId) : null)
            ?? data.ApprovalWorkflows.FirstOrDefault(w => w.TenantKey == item.TenantKey && w.IsActive && w.IsDefault);

    /// <summary>
    /// A setting for the item from the settings hierarchy: the most specific node (sub-type over
    /// type over trading partner over tenant) matching the item's partner and its agreements that
    /// sets the value.
    /// </summary>
    private static T? Setting<T>(StoreData data, ClaimOrSettlementEntity item, Func<SettingsNodeEntity, T?> value) where T : struct
        => SettingNode(data, item, n => value(n).HasValue) is { } node ? value(node) : null;

    private static SettingsNodeEntity? SettingNode(StoreData data, ClaimOrSettlementEntity item, Func<SettingsNodeEntity, bool> sets, AgreementEntity? only = null)
    {
        var agreements = only is not null
            ? [only]
            : item.Agreements.Select(l => data.FindAgreement(item.TenantKey, l.AgreementId)).OfType<AgreementEntity>().ToList();
        return data.SettingsNodes
            .Where(n => n.TenantKey == item.TenantKey && (n.TradingPartnerId is null || n.TradingPartnerId == item.TradingPartnerId))
            .Where(n => n.AgreementType is null || agreements.Any(a => a.Type == n.AgreementType
                && (n.AgreementSubType is null || n.AgreementSubType.SubTypeId == a.SubTypeId)))
            .Where(sets)
            .OrderByDescending(n => (n.TradingPartnerId is null ? 0 : 1) + (n.AgreementType is null ? 0 : 2) + (n.AgreementSubType is null ? 0 : 4))
            .FirstOrDefault();
    }

    /// <summary>
    /// Starts the workflow of a Draft item: copies its approval workflow if it has none yet,
    /// includes the chosen lead collaborators (409 when the workflow has a collaborator step and
    /// none of the partner's lead collaborators is chosen or already included) and approves the
    /// draft step.
    /// </summary>
    private static IResult ApproveDraft(InMemoryStore store, ApiContext caller, Guid id, Guid[] collaboratorIds)
        => store.Write(data =>
        {
            var (item, error) = Find(data, caller, id, null, Need.InternalWrite);
            if (error is not null)
            {
                return error;
            }

            var workflow = item!.Workflow is { Steps.Count: > 0 } ? item.Workflow : WorkflowInstanceEntity.Of(ApprovalWorkflowFor(data, item));
            if (item.Status != ClaimStatus.Draft || workflow is null)
            {
                return ApiResults.Status(StatusCodes.Status400BadRequest);
            }

            var leads = data.FindPartner(item.TenantKey, item.TradingPartnerId)?.LeadCollaboratorUserIds ?? [];
            var chosen = collaboratorIds.Where(leads.Contains).Distinct().ToList();
            if (chosen.Count == 0)
            {
                chosen = item.CollaboratorIds.Where(leads.Contains).ToList();
            }

            if (chosen.Count == 0 && workflow.Steps.Any(s => s.IsCollaboratorStep))
            {
                return ApiResults.Status(StatusCodes.Status409Conflict);
            }

            item.Workflow = workflow;
            item.CollaboratorIds = chosen;
            workflow.CurrentStepId = workflow.Steps[0].Id;
            Advance(data, caller, item, wasInDraftStep: true);
            return ApiResults.Done();
        });

    /// <summary>
    /// The caller approves the current step of an Open item (or, onHold, the trading-partner
    /// standing step of an OnHold item; an Open item there is approved as an open step). Only
    /// the step's approvers may (403).
    /// </summary>
    private static IResult ApproveStep(InMemoryStore store, ApiContext caller, Guid id, bool onHold)
        => store.Write(data =>
        {
            var (item, error) = Find(data, caller, id, null, Need.See);
            if (error is not null || item!.DeletedOn is not null)
            {
                return error ?? ApiResults.Status(StatusCodes.Status409Conflict);
            }

            var expected = onHold && item.Status == ClaimStatus.OnHold ? ClaimStatus.OnHold : ClaimStatus.Open;
            if (item.Status != expected || item.Workflow is not { Steps.Count: > 0 } workflow
                || (expected == ClaimStatus.OnHold && !CurrentStep(workflow).IsTradingPartnerStandingStep))
            {
                return ApiResults.Status(StatusCodes.Status409Conflict);
            }

            if (!StepUsers(data, item, CurrentStep(workflow)).Contains(caller.UserKey))
            {
                return ApiResults.Status(StatusCodes.Status403Forbidden);
            }

            Advance(data, caller, item, wasInDraftStep: false);
            return ApiResults.Done();
        });

    /// <summary>
    /// Records the caller's approval of the current step and moves on: the next step (status
    /// Open), or after the last step ReadyToPost / Closed.
    /// </summary>
    private static void Advance(StoreData data, ApiContext caller, ClaimOrSettlementEntity item, bool wasInDraftStep)
    {
        var workflow = item.Workflow!;
        var step = CurrentStep(workflow);
        if (!step.Approvers.Contains(caller.UserKey))
        {
            step.Approvers.Add(caller.UserKey);
        }

        var approvers = step.Approvers.Select(a => UserName(data, a)).ToArray();
        var oldStatus = item.Status;
        var next = workflow.Steps.IndexOf(step) + 1;
        if (next < workflow.Steps.Count)
        {
            workflow.CurrentStepId = workflow.Steps[next].Id;
            item.Status = ClaimStatus.Open;
            data.LogActivity(caller, Event(item, ActivityLogEvent.ClaimAdvanced, ActivityLogEvent.SettlementAdvanced), item, new
            {
                wasInDraftStep,
                oldStep = step.Name,
                newStep = workflow.Steps[next].Name,
                oldStatus = oldStatus == item.Status ? (int?)null : (int)oldStatus,
                newStatus = oldStatus == item.Status ? (int?)null : (int)item.Status,
                approvers,
            });
            return;
        }

        item.Status = Setting(data, item, n => n.PostingRequired) == true ? ClaimStatus.ReadyToPost : ClaimStatus.Closed;
        data.LogActivity(caller, Event(item, ActivityLogEvent.ClaimAdvancedToClosedState, ActivityLogEvent.SettlementAdvancedToClosedState), item,
            new { oldStatus = (int)oldStatus, newStatus = (int)item.Status, oldStep = step.Name, approvers });
    }

    /// <summary>
    /// Open → Queried with a Query comment (external), by one of the current step's approvers or
    /// an internal user with Write. Answers the comment bare.
    /// </summary>
    private static IResult Query(InMemoryStore store, ApiContext caller, Guid id, string text)
        => store.Write(data =>
        {
            var (item, error) = Find(data, caller, id, null, Need.See);
            if (error is not null || item!.DeletedOn is not null)
            {
                return error ?? ApiResults.Status(StatusCodes.Status409Conflict);
            }

            if (item.Status != ClaimStatus.Open || item.Workflow is not { Steps.Count: > 0 } workflow)
            {
                return ApiResults.Status(StatusCodes.Status409Conflict);
            }

            if (!StepUsers(data, item, CurrentStep(workflow)).Contains(caller.UserKey)
                && !(IsInternal(data, caller) && data.AccessToItem(caller.UserKey, item) == PermissionType.Write))
            {
                return ApiResults.Status(StatusCodes.Status403Forbidden);
            }

            var comment = AddComment(data, caller, item, text, CommentType.Query, isExternal: true);
            item.Status = ClaimStatus.Queried;
            data.LogActivity(caller, Event(item, ActivityLogEvent.ClaimQueried, ActivityLogEvent.SettlementQueried), item,
                new { oldStatus = (int)ClaimStatus.Open, newStatus = (int)ClaimStatus.Queried, comment = comment.CommentText });
            return ApiResults.Bare(new QueryClaimOrSettlementRequest.Comment(comment.Id, comment.CreatedAt, comment.UserId, comment.UserName, comment.CommentText, comment.CommentType, comment.IsExternal));
        });

    /// <summary>
    /// Resolves a query with a Resolution comment: continue (Queried → Open at the same step,
    /// answers the comment bare) or stop (Queried/Open/OnHold → the first step, approvals cleared).
    /// </summary>
    private static IResult Resolve(InMemoryStore store, ApiContext caller, Guid id, string text, bool stop)
        => store.Write(data =>
        {
            var (item, error) = Find(data, caller, id, null, Need.InternalWrite);
            if (error is not null)
            {
                return error;
            }

            var allowed = stop ? item!.Status is ClaimStatus.Queried or ClaimStatus.Open or ClaimStatus.OnHold : item!.Status == ClaimStatus.Queried;
            if (!allowed || item.Workflow is not { Steps.Count: > 0 } workflow)
            {
                return ApiResults.Status(StatusCodes.Status409Conflict);
            }

            var oldStatus = item.Status;
            var comment = AddComment(data, caller, item, text, CommentType.Resolution, isExternal: true);
            if (stop)
            {
                workflow.Steps.ForEach(s => s.Approvers.Clear());
                workflow.CurrentStepId = workflow.Steps[0].Id;
                item.Status = workflow.Steps[0].IsTradingPartnerStandingStep ? ClaimStatus.OnHold : ClaimStatus.Draft;
            }
            else
            {
                item.Status = ClaimStatus.Open;
            }

            data.LogActivity(caller, stop
                ? Event(item, ActivityLogEvent.ClaimWorkflowStopped, ActivityLogEvent.SettlementWorkflowStopped)
                : Event(item, ActivityLogEvent.ClaimWorkflowContinued, ActivityLogEvent.SettlementWorkflowContinued), item,
                new { oldStatus = (int)oldStatus, newStatus = (int)item.Status, comment = comment.CommentText });
            return stop
                ? ApiResults.Done()
                : ApiResults.Bare(new WorkflowComment(comment.Id, comment.CreatedAt, comment.UserId, comment.UserName, comment.CommentText, comment.CommentType));
        });

    /// <summary>
    /// Sets the adjustment of each named agreement line (the item's value = values + adjustments)
    /// and keeps the comment text as an internal comment.
    /// </summary>
    private static IResult Adjust(InMemoryStore store, ApiContext caller, Guid id, IDictionary<string, decimal> adjustments, string? text)
        => store.Write(data =>
        {
            var (item, error) = Find(data, caller, id, null, Need.InternalWrite);
            if (error is not null)
            {
                return error;
            }

            if (adjustments.Count == 0 || adjustments.Keys.Any(a => item!.Agreements.All(line => line.AgreementId != a)))
            {
                return ApiResults.Status(StatusCodes.Status400BadRequest);
            }

            var oldValue = item!.Value ?? 0m;
            var changes = new Dictionary<string, object>();
            foreach (var (agreementId, adjustment) in adjustments)
            {
                var line = item.Agreements.First(l => l.AgreementId == agreementId);
                changes[agreementId] = new { oldValue = line.AdjustmentValue, newValue = adjustment };
                line.AdjustmentValue = adjustment;
            }

            if (!string.IsNullOrWhiteSpace(text))
            {
                AddComment(data, caller, item, text, CommentType.Comment, isExternal: false);
            }

            data.LogActivity(caller, Event(item, ActivityLogEvent.ClaimAdjusted, ActivityLogEvent.SettlementAdjusted), item,
                new { oldValue, newValue = item.Value ?? 0m, adjustments = changes });
            return ApiResults.Done();
        });
}
