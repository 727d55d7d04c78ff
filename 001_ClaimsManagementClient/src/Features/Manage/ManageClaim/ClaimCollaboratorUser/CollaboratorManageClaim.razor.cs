/*
 * Backs a collaborator's claim page: each time parameters arrive, it copies the parent's mapped
 * claim into a local model, an edit context, a workflow progress-bar state and the list of
 * approvers for the current step. Approval goes through a MediatR request, shows a toast, then
 * asks the parent to reload through the GetClaim callback, which sets parameters again and
 * rebuilds everything. The first tenant seen is cached, and a later different tenant sends the
 * user back to the claims listing. Boolean flags switch the panel between activity log and
 * comments and track approval and query modes.
 */
using ClaimsManagement.Client.Features.Manage.Shared.Activity;
using ClaimsManagement.Client.Features.Manage.Shared.Comments;
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Client.Helpers;
using ClaimsManagement.Client.Infrastructure.Toast;
using ClaimsManagement.Languages.Features.ManageClaim;
using ClaimsManagement.Shared.Extensions;
using ClaimsManagement.Shared.Features.Layout.TenantSelection;
using ClaimsManagement.Shared.Features.Manage.Shared;
using ClaimsManagement.Shared.Features.Manage.Shared.Workflow;
using ClaimsManagement.Shared.Features.Manage.Shared.Activity;
using ClaimsManagement.Shared.Features.Permissions;
using ClaimsManagement.Shared.Features.Shared;

using Enable.Design.Workflow;
using WorkflowStep = Enable.Design.Workflow.WorkflowStep;
using File = ClaimsManagement.Shared.Features.Manage.Shared.File;

using ClaimsManagement.Shared.Infrastructure.FeatureFlags;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;

using ClaimsManagement.Client.State;
using ClaimsManagement.Client.Features.Permissions;

using Enable.Design.Dialog;
using Enable.Design.Info;

using ClaimsManagement.Client.Infrastructure.FeatureFlags;
using Microsoft.AspNetCore.Components.Authorization;

namespace ClaimsManagement.Client.Features.Manage.ManageClaim.ClaimCollaboratorUser;

[Authorize]
public partial class CollaboratorManageClaim {
    [CascadingParameter] private TenantSettingMapping ActiveTenant { get; set; } = default!;
    [CascadingParameter] public Task<AuthenticationState> AuthenticationStateTask { get; set; } = default!;

    [Parameter] public MappedClaimOrSettlement Claim { get; set; } = default!;

    [Parameter] public EventCallback GetClaim { get; set; }

    private readonly Dictionary<string, ClaimStatus> _statuses = EnumHelpers.GetAsDictionary<ClaimStatus>();

    /// <summary>
    /// Starts as an empty model so the page has something to read before the first parameter set
    /// replaces it.
    /// </summary>
    private ClaimOrSettlementModel _claim = new ClaimOrSettlementModel();
    private bool IsDeletedClaim => _claim.DeletedOn != null;
    private TenantDetails? _tenantDetails;

    /// <summary>
    /// Stays null until HandleSuccessfulResult builds it, which is why Dispose checks for null.
    /// </summary>
    private EditContext _editContext = null!;

    private bool _claimExists;
    private bool _activityLogVisible = true;
    private bool _isApproving;
    /// <summary>
    /// Separate from _isApproving: this one is only set while the approval request is in flight and
    /// blocks a second submit.
    /// </summary>
    private bool _isSubmittingApproval;

    [Inject] private BreadcrumbsState BreadcrumbsState { get; set; } = default!;
    [Inject] private IFeatureFlagService FeatureFlagService { get; set; } = default!;
    [Inject] private NavigationManager NavManager { get; set; } = default!;
    [Inject] private IMediator Mediator { get; set; } = default!;
    [Inject] private IPermissionsService PermissionsService { get; set; } = default!;
    [Inject] private EnableToastService ToastService { get; set; } = default!;

    private ActivityData[] _activityData = default!;
    private Guid _userId;
    /// <summary>
    /// Null until a claim with a workflow has been processed; HideApproveButton compares it with
    /// _userId.
    /// </summary>
    private WorkflowUser[]? _approvalWorkflowStepApprovers;
    private bool _isQuerying;

    private WorkflowProgressBar.WorkflowState _workflowState = new WorkflowProgressBar.WorkflowState(Array.Empty<WorkflowStep>());

    /// <summary>
    /// OnParametersSet runs on every parent render, so this limits the breadcrumb to one update per
    /// component instance.
    /// </summary>
    private bool _menuCrumbSet;
    private bool _enableSubscribeFunctionality;
    private bool _enableConfigurableErpColumnsFunctionality;
    private Guid? _cachedTenantKey;

    protected override async Task OnInitializedAsync()
    {
        // The user key read here is matched against approver ids to decide whether the approve
        // button is shown.
        _userId = (await AuthenticationStateTask).User.GetUserKey();

        // Both flag lookups start before any await so they run concurrently; reading Result after
        // WhenAll does not block because both tasks have finished.
        var enableSubscribeFunctionalityTask = FeatureFlagService.IsEnabled(FeatureFlagNames.EnableSubscribeFunctionality);
        var enableConfigurableErpColumnsFunctionalityTask = FeatureFlagService.IsEnabled(FeatureFlagNames.ConfigurableErpColumns);
        
        await Task.WhenAll(enableSubscribeFunctionalityTask, enableConfigurableErpColumnsFunctionalityTask);
        
        _enableSubscribeFunctionality = enableSubscribeFunctionalityTask.Result;
        _enableConfigurableErpColumnsFunctionality = enableConfigurableErpColumnsFunctionalityTask.Result;
    }

    protected override void OnParametersSet()
    {
        if (Claim == null)
        {
            NavigateToListing();
            return;
        }

        if (ActiveTenant is not null)
        {
            // Only the first non-null tenant is stored; if tenant A was cached and the cascade
            // later supplies tenant B, the ids differ and the page navigates away without
            // rebuilding the claim.
            _cachedTenantKey ??= ActiveTenant.Id;
            if (_cachedTenantKey != ActiveTenant.Id)
            {
                NavigateToListing();
                return;
            }
            
            // Order matters: HandleSuccessfulResult replaces _claim before
            // SetCurrentWorkflowStepApprovers reads _claim.Workflow.
            HandleSuccessfulResult(Claim);
            SetMenuCrumb(Claim.Name);
            SetCurrentWorkflowStepApprovers();
        }
    }

    private async Task ApproveWorkflowStep()
    {
        // Guards against double clicks while an earlier approval is still awaiting the server.
        if (_isSubmittingApproval)
        {
            return;
        }

        _isApproving = true;
        if(_claim.Value == null) return;
        
        _isSubmittingApproval = true;
        var approveWorkflowStepResult = await Mediator.Send(new ApproveOpenWorkflowStepRequest(Claim.Id));
        if (approveWorkflowStepResult.IsSuccess)
        {
            ToastService.RaiseSuccess(Languages.Features.ManageClaim.ManageClaim.ClaimApprovedSuccessMessage);
        }
        else
        {
            ToastService.RaiseError(Languages.Features.ManageClaim.ManageClaim.UnableToApproveClaimOrSettlement);
        }

        // The reload runs only if the parent supplied a callback, and both flags are cleared only
        // after it completes.
        if (GetClaim.HasDelegate)
        {
            await GetClaim.InvokeAsync();
        }
        _isApproving = false;
        _isSubmittingApproval = false;
    }

    private void SetCurrentWorkflowStepApprovers()
    {
        if(_claim.Workflow == null) return;
        
        var workflowStepId = _claim.Workflow.CurrentStepId;
        if (workflowStepId != null)
        {
            // Uses the workflow group's users, falling back to the lead collaborators when the
            // group or its user list is null; a current step with no group and two lead
            // collaborators yields two approvers.
            _approvalWorkflowStepApprovers = _claim.Workflow.Steps
                .Where(s => s.Id == workflowStepId)
                .SelectMany(s => s.WorkflowGroup?.Users ?? s.LeadCollaborators)
                .ToArray();
        }
        else
        {
            // No current step leaves an empty list, so HideApproveButton returns true.
            _approvalWorkflowStepApprovers = Array.Empty<WorkflowUser>();
        }
    }

    private bool HideApproveButton()
    {
        // The lifted comparison gives true for a count of 0 and false for 1 or more; while the
        // array is null the count is null and null <= 0 is false, so the button is not hidden.
        return _approvalWorkflowStepApprovers?.Count(aw => aw.Id == _userId) <= 0;
    }

    private void HandleSuccessfulResult(MappedClaimOrSettlement claim)
    {
        if (claim != null && ActiveTenant != null)
        {
            _activityData = Array.Empty<ActivityData>();
            // A missing claim or settlement name becomes an empty string.
            _activityData = claim.Activities.Select(o => new ActivityData(o.Timestamp, o.Event, o.ClaimOrSettlementName ?? string.Empty, o.UserName, o.ClaimOrSettlementId, o.Id, o.JsonPayload)).ToArray();

            // Without a workflow, the previous progress-bar state is kept.
            if (claim.Workflow is not null)
            {
                _workflowState = new(claim.Workflow.Steps.Select(s => ConvertWorkflowStep(claim, s)).ToArray());
            }

            // Comments are sorted oldest first.
            var comments = claim.Comments
                .Select(o => new ClaimsManagement.Shared.Features.Manage.Shared.Comment(o.Id, o.CreatedAt, o.UserId, o.UserName, o.CommentText, o.CommentType, o.IsExternal))
                .OrderBy(o => o.CreatedAt).ToList();

            var files = claim.Files
                .Select(o => new File(o.Name, o.Bytes))
                .ToList();

            // Null agreements become an empty list, while null payments below stay null.
            var agreements = claim.Agreements != null
                ? claim.Agreements.Select(o => new Agreement(o.Id.ToString(), o.InternalId, o.Name, o.StartDate, o.EndDate, o.Type, o.Value, o.AdjustmentValue, o.ErpColumnHeaderValues, o.SelectedTax, o.Category, null, o.ExternalId)).ToList()
                : new List<Agreement>();

            // Hidden attachments are left out of the model.
            var attachments = claim.Attachments
                .Where(a => !a.Hidden)
                .Select(a => new Attachment(a.Name, a.BlobIdentifier, a.Type, a.Hidden, a.RequestedAt, a.GeneratedAt, a.SizeInBytes))
                .ToList();

            var payments = claim.Payments?.Select(p => new Payment(p.Id, p.Value, p.Reference, p.Date)).ToList();

            _tenantDetails = claim.TenantDetails;
            // The tenant id comes from the active tenant, not from the claim.
            _claim = new ClaimOrSettlementModel(claim.Id, claim.Name, ActiveTenant.Id, claim.TradingPartnerId, claim.TradingPartnerName, claim.StartDate, claim.EndDate, claim.Status, claim.Value, claim.DeletedOn, comments, claim.IsSubscribed, claim.GenerationDate, files, attachments, claim.Workflow, agreements, payments, claim.CurrencySymbol);
            _claimExists = true;

            _editContext = new EditContext(_claim);
            _editContext.OnFieldChanged += HandleFieldChanged;
        }
    }

    /// <summary>
    /// Any recorded approver marks a step Completed, even the current one; otherwise the current
    /// step is Queried when the claim status is Queried and Active in every other case, and any
    /// other step is Future.
    /// </summary>
    private static WorkflowStep ConvertWorkflowStep(MappedClaimOrSettlement claim, ClaimsManagement.Shared.Features.Manage.Shared.WorkflowStep step)
    {
        string name = step.Name;
        var state = step.Approvers.Any()
            ? WorkflowStepState.Completed
            : step.Id == claim.Workflow!.CurrentStepId
                ? (claim.Status == ClaimStatus.Queried ? WorkflowStepState.Queried : WorkflowStepState.Active)
                : WorkflowStepState.Future;

        // Collaborator steps list their lead collaborators; other steps assume a non-null workflow
        // group.
        IEnumerable<WorkflowUser> users = step.IsCollaboratorStep ? step.LeadCollaborators : step.WorkflowGroup!.Users;
        // A user shows as Approved when their id is in the step's approver list, otherwise as
        // Pending.
        var stepUsers = users.Select(u => new WorkflowStepUser(u.Name, step.Approvers.Contains(u.Id) ? WorkflowStepUserApprovalState.Approved : WorkflowStepUserApprovalState.Pending));

        return new WorkflowStep(name, state, stepUsers);
    }

    private void HandleFieldChanged(object? sender, FieldChangedEventArgs e)
    {
        // Field edits change no component state; the handler only reads and discards the context.
        _ = this._editContext;
    }

    /// <summary>
    /// Detaches the handler from the current edit context; the null check covers disposal before
    /// any claim was loaded.
    /// </summary>
    public void Dispose()
    {
        if (_editContext is not null)
        {
            _editContext.OnFieldChanged -= HandleFieldChanged;
        }
    }

    private void NavigateToListing()
    {
        // With tenant identifier "t1" this goes to "/t1/claims-listing".
        NavManager.NavigateTo("/" + ActiveTenant.TenantIdentifier + "/claims-listing");
    }

    /// <summary>
    /// Only opens the approval state; the request itself is sent by ApproveWorkflowStep, and
    /// CancelApprove closes the state again.
    /// </summary>
    private void ApproveClaim()
    {
        _isApproving = true;
    }

    private void ShowActivityLog()
    {
        _activityLogVisible = true;
    }

    private void ShowComments()
    {
        _activityLogVisible = false;
    }

    private void CancelApprove()
    {
        _isApproving = false;
    }

    /// <summary>
    /// Acts as a toggle: a second call leaves query mode, and entering it switches the panel to
    /// comments.
    /// </summary>
    private void QueryClaim()
    {
        if (_isQuerying)
        {
            _isQuerying = false;
            return;
        }

        _isQuerying = true;

        _activityLogVisible = false;
    }

    /// <summary>
    /// A sent query leaves query mode; the reload shows the claim as Queried.
    /// </summary>
    private async Task AfterQuery()
    {
        _isQuerying = false;
        await GetClaim.InvokeAsync();
    }

    private string GetQueriedMessage()
    {
        // First throws if no step matches CurrentStepId, so this is only valid while a current
        // step exists; the previous step is the first step in the list, not the one before the
        // current one.
        var currentStep = _claim.Workflow.Steps.First(s => s.Id == _claim.Workflow.CurrentStepId);
        var previousStep = _claim.Workflow.Steps.First();
        // For a collaborator step the message names the trading partner instead of the step.
        return string.Format(Languages.Features.ManageClaim.ManageClaim.ClaimQueried, currentStep.IsCollaboratorStep ? _claim.TradingPartnerName : currentStep.Name, previousStep.Name);
    }

    private void SetMenuCrumb(string claimName)
    {
        if (_menuCrumbSet) return;

        BreadcrumbsState.SetCurrentPage(claimName, Languages.General.Breadcrumbs.Claims);
        _menuCrumbSet = true;
    }

}
