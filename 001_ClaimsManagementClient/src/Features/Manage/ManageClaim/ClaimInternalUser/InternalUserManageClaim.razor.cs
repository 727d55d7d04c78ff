using ClaimsManagement.Client.Features.Manage.Shared;
using ClaimsManagement.Client.Features.Manage.Shared.Activity;
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Client.Infrastructure.FeatureFlags;
using ClaimsManagement.Client.Infrastructure.Toast;
using ClaimsManagement.Client.State;
using ClaimsManagement.Shared.Extensions;
using ClaimsManagement.Shared.Features.Manage.ManageClaim;
using ClaimsManagement.Shared.Features.Manage.Shared;
using ClaimsManagement.Shared.Features.Permissions;
using ClaimsManagement.Shared.Features.Shared;
using ClaimsManagement.Shared.Infrastructure.FeatureFlags;
using Enable.Design.Workflow;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using WorkflowStep = Enable.Design.Workflow.WorkflowStep;
using File = ClaimsManagement.Shared.Features.Manage.Shared.File;
using ManageClaimResources = ClaimsManagement.Languages.Features.ManageClaim.ManageClaim;
using GeneralResources = ClaimsManagement.Languages.General.General;

namespace ClaimsManagement.Client.Features.Manage.ManageClaim.ClaimInternalUser;

/// <summary>
/// The claim page for internal users (admins and users with claims permissions): besides what
/// collaborators see, it edits the name and the agreements, runs the workflow (approve, query,
/// resolve a query, lead collaborators), and posts, settles or deletes the claim. Write actions
/// need the Write permission on the claim and a claim that is not deleted.
/// </summary>
[Authorize]
public partial class InternalUserManageClaim
{
    [CascadingParameter] private TenantSettingMapping ActiveTenant { get; set; } = default!;
    [CascadingParameter] public Task<AuthenticationState> AuthenticationStateTask { get; set; } = default!;

    [Parameter] public MappedClaimOrSettlement Claim { get; set; } = default!;

    [Parameter] public EventCallback GetClaim { get; set; }

    [Inject] private BreadcrumbsState BreadcrumbsState { get; set; } = default!;
    [Inject] private IFeatureFlagService FeatureFlagService { get; set; } = default!;
    [Inject] private NavigationManager NavManager { get; set; } = default!;
    [Inject] private IMediator Mediator { get; set; } = default!;
    [Inject] private EnableToastService ToastService { get; set; } = default!;

    private ClaimOrSettlementModel _claim = new ClaimOrSettlementModel();
    private bool IsDeletedClaim => _claim.DeletedOn != null;
    private TenantDetails? _tenantDetails;

    private bool _claimExists;
    private bool _activityLogVisible = true;
    private bool _isQuerying;
    private bool _isEditing;
    private bool _isSaving;
    private bool _claimNameExists;
    private bool _showApprovePanel;
    private bool _showCollaboratorsPanel;

    private ClaimToSave _claimToSave = new ClaimToSave();
    private EditContext? _editContext;

    private ActivityData[] _activityData = default!;
    private Guid _userId;
    private WorkflowUser[]? _approvalWorkflowStepApprovers;

    private WorkflowProgressBar.WorkflowState _workflowState = new WorkflowProgressBar.WorkflowState(Array.Empty<WorkflowStep>());

    private ResolveWorkflowQueryModal? _resolveWorkflowQueryModal;
    private ConfirmActionModal _confirmActionModal = null!;
    private ConfirmRemoveAgreementModal _confirmRemoveAgreementModal = null!;
    private string _confirmActionHeading = string.Empty;
    private string _confirmActionDescription = string.Empty;
    private Func<Task>? _confirmAction;

    private bool _menuCrumbSet;
    private bool _enableSubscribeFunctionality;
    private bool _enableConfigurableErpColumnsFunctionality;
    private Guid? _cachedTenantKey;

    /// <summary>
    /// Write actions (edit, delete, lead collaborators, resolve, post, settle) and the agreement
    /// details need Write on the claim; a deleted claim is read only.
    /// </summary>
    private bool CanEdit => Claim.UserPermissionType == PermissionType.Write && !IsDeletedClaim;

    /// <summary>
    /// Lead collaborators only matter to a workflow that has a collaborator step and has not
    /// finished yet.
    /// </summary>
    private bool CanConfigureCollaborators => _claim.Status is ClaimStatus.Draft or ClaimStatus.Open or ClaimStatus.Queried or ClaimStatus.OnHold
        && (_claim.Workflow?.Steps?.Any(s => s.IsCollaboratorStep) ?? false);

    /// <summary>
    /// The names of the agreements the claim had when editing started and the edit has taken off.
    /// </summary>
    private ICollection<string> RemovedAgreementNames => _claim.Agreements
        .Where(a => _claimToSave.Agreements.All(kept => kept.Id != a.Id))
        .Select(a => a.Name)
        .ToList();

    protected override async Task OnInitializedAsync()
    {
        _userId = (await AuthenticationStateTask).User.GetUserKey();

        var enableSubscribeFunctionalityTask = FeatureFlagService.IsEnabled(FeatureFlagNames.EnableSubscribeFunctionality);
        var enableConfigurableErpColumnsFunctionalityTask = FeatureFlagService.IsEnabled(FeatureFlagNames.ConfigurableErpColumns);

        await Task.WhenAll(enableSubscribeFunctionalityTask, enableConfigurableErpColumnsFunctionalityTask);

        _enableSubscribeFunctionality = enableSubscribeFunctionalityTask.Result;
        _enableConfigurableErpColumnsFunctionality = enableConfigurableErpColumnsFunctionalityTask.Result;
    }

    protected override void OnParametersSet()
    {
        // A missing claim sends the user back to the listing.
        if (Claim == null)
        {
            NavigateToListing();
            return;
        }

        if (ActiveTenant is not null)
        {
            // The first tenant seen is cached; a later tenant switch leaves the claim for that
            // tenant's listing.
            _cachedTenantKey ??= ActiveTenant.Id;
            if (_cachedTenantKey != ActiveTenant.Id)
            {
                NavigateToListing();
                return;
            }

            HandleSuccessfulResult(Claim);
            SetMenuCrumb(Claim.Name);
            SetCurrentWorkflowStepApprovers();
        }
    }

    /// <summary>
    /// The approve button shows while the claim waits at a workflow step (draft, open or on hold),
    /// has a value, is not deleted, and the signed-in user is one of the current step's approvers.
    /// </summary>
    private bool ShowApproveButton()
    {
        return _claim.DeletedOn == null
            && _claim.Status is ClaimStatus.Draft or ClaimStatus.Open or ClaimStatus.OnHold
            && _claim.Value.HasValue
            && (_approvalWorkflowStepApprovers?.Any(u => u.Id == _userId) ?? false);
    }

    private void SetCurrentWorkflowStepApprovers()
    {
        // Rebuilt on every load, so approvers of a step the claim has left do not linger.
        _approvalWorkflowStepApprovers = null;
        var workflowStepId = _claim.Workflow?.CurrentStepId;
        if (workflowStepId == null) return;

        // A step with a workflow group draws its approvers from the group's users; the
        // collaborator step from its lead collaborators.
        _approvalWorkflowStepApprovers = _claim.Workflow!.Steps!
            .Where(s => s.Id == workflowStepId)
            .SelectMany(s => s.WorkflowGroup?.Users ?? s.LeadCollaborators ?? [])
            .ToArray();
    }

    private void HandleSuccessfulResult(MappedClaimOrSettlement claim)
    {
        _activityData = claim.Activities.Select(o => new ActivityData(o.Timestamp, o.Event, o.ClaimOrSettlementName ?? string.Empty, o.UserName, o.ClaimOrSettlementId, o.Id, o.JsonPayload)).ToArray();

        if (claim.Workflow is not null)
        {
            _workflowState = new(claim.Workflow.Steps!.Select(s => ConvertWorkflowStep(claim, s)).ToArray());
        }

        var comments = claim.Comments
            .Select(o => new ClaimsManagement.Shared.Features.Manage.Shared.Comment(o.Id, o.CreatedAt, o.UserId, o.UserName, o.CommentText, o.CommentType, o.IsExternal))
            .OrderBy(o => o.CreatedAt).ToList();

        var files = claim.Files
            .Select(o => new File(o.Name, o.Bytes, o.Hidden))
            .ToList();

        var agreements = claim.Agreements != null
            ? claim.Agreements.Select(o => new Agreement(o.Id.ToString(), o.InternalId, o.Name, o.StartDate, o.EndDate, o.Type, o.Value, o.AdjustmentValue, o.ErpColumnHeaderValues, o.SelectedTax, o.Category, o.References, o.ExternalId)).ToList()
            : new List<Agreement>();

        // Internal users see hidden attachments too, so they can show them again.
        var attachments = claim.Attachments
            .Select(a => new Attachment(a.Name, a.BlobIdentifier, a.Type, a.Hidden, a.RequestedAt, a.GeneratedAt, a.SizeInBytes))
            .ToList();

        var payments = claim.Payments?.Select(p => new Payment(p.Id, p.Value, p.Reference, p.Date)).ToList();

        _tenantDetails = claim.TenantDetails;
        _claim = new ClaimOrSettlementModel(claim.Id, claim.Name, ActiveTenant.Id, claim.TradingPartnerId, claim.TradingPartnerName, claim.StartDate, claim.EndDate, claim.Status, claim.Value, claim.DeletedOn, comments, claim.IsSubscribed, claim.GenerationDate, files, attachments, claim.Workflow, agreements, payments, claim.CurrencySymbol);
        _claimExists = true;
    }

    private static WorkflowStep ConvertWorkflowStep(MappedClaimOrSettlement claim, ClaimsManagement.Shared.Features.Manage.Shared.WorkflowStep step)
    {
        var approvers = step.Approvers ?? [];
        // Any recorded approver marks a step Completed; otherwise the current step is Active (or
        // Queried while the claim is queried) and every other step is Future.
        var state = approvers.Any()
            ? WorkflowStepState.Completed
            : step.Id == claim.Workflow!.CurrentStepId
                ? (claim.Status == ClaimStatus.Queried ? WorkflowStepState.Queried : WorkflowStepState.Active)
                : WorkflowStepState.Future;

        IEnumerable<WorkflowUser> users = (step.IsCollaboratorStep ? step.LeadCollaborators : step.WorkflowGroup?.Users) ?? [];
        var stepUsers = users.Select(u => new WorkflowStepUser(u.Name, approvers.Contains(u.Id) ? WorkflowStepUserApprovalState.Approved : WorkflowStepUserApprovalState.Pending));

        return new WorkflowStep(step.Name, state, stepUsers);
    }

    private void StartEditing()
    {
        // The edit works on a copy of the name and the agreement set; the claim on screen only
        // changes once the save has reloaded it.
        _claimToSave = new ClaimToSave(_claim.Id, _claim.Name, ActiveTenant.Id, _claim.TradingPartnerId, _claim.Agreements);
        _editContext = new EditContext(_claimToSave);
        _claimNameExists = false;
        _isEditing = true;
    }

    private void CancelEditing()
    {
        _isEditing = false;
        _claimNameExists = false;
    }

    private void RemoveAgreement(string agreementId)
    {
        _claimToSave.Agreements.RemoveWhere(a => a.Id == agreementId);
    }

    private void AddAgreements(ICollection<Agreement> agreements)
    {
        foreach (var agreement in agreements)
        {
            _claimToSave.Agreements.Add(agreement);
        }
    }

    /// <summary>
    /// Runs once the form is valid: a name another claim has is refused; removing agreements asks
    /// for confirmation first; otherwise the claim is saved at once.
    /// </summary>
    private async Task SaveClaim()
    {
        if (_isSaving) return;
        _isSaving = true;

        var duplicateCheck = await Mediator.Send(new CheckDuplicateClaimNamesOnUpdateRequest(_claimToSave));
        _isSaving = false;

        if (!duplicateCheck.IsSuccess)
        {
            ToastService.RaiseError(ManageClaimResources.UnableToSaveClaimMessage);
            return;
        }

        _claimNameExists = duplicateCheck.Payload;
        if (_claimNameExists)
        {
            ToastService.RaiseError(ManageClaimResources.ClaimNameExistsMessage);
            return;
        }

        if (RemovedAgreementNames.Any())
        {
            _confirmRemoveAgreementModal.IsModalOpen = true;
            return;
        }

        await SendSaveClaim();
    }

    private async Task SendSaveClaim()
    {
        if (_isSaving) return;
        _isSaving = true;

        var result = await Mediator.Send(new SaveClaimRequest(_claimToSave));
        if (result.IsSuccess)
        {
            ToastService.RaiseSuccess(ManageClaimResources.ClaimSavedMessage);
            _isEditing = false;
            await GetClaim.InvokeAsync();
        }
        else
        {
            ToastService.RaiseError(ManageClaimResources.UnableToSaveClaimMessage);
        }

        _isSaving = false;
    }

    private void OpenApprovePanel()
    {
        _showApprovePanel = true;
    }

    private void CloseApprovePanel()
    {
        _showApprovePanel = false;
    }

    private void OpenCollaboratorsPanel()
    {
        _showCollaboratorsPanel = true;
    }

    private void CloseCollaboratorsPanel()
    {
        _showCollaboratorsPanel = false;
    }

    private void OpenResolveQueryModal()
    {
        _resolveWorkflowQueryModal?.OpenModal();
    }

    /// <summary>
    /// Entering query mode switches to the comments, where the query is written.
    /// </summary>
    private void QueryClaim()
    {
        _isQuerying = !_isQuerying;
        if (_isQuerying)
        {
            _activityLogVisible = false;
        }
    }

    /// <summary>
    /// A sent query leaves query mode; the reload shows the claim as Queried.
    /// </summary>
    private async Task AfterQuery()
    {
        _isQuerying = false;
        await GetClaim.InvokeAsync();
    }

    private void OpenDeleteModal() => OpenConfirmActionModal(GeneralResources.ConfirmDeletion, ManageClaimResources.ClaimDeletionQuestion, DeleteClaim);

    private void OpenPostModal() => OpenConfirmActionModal(ManageClaimResources.ConfirmMarkingAsPosted, ManageClaimResources.MarkingAsPostedQuestion, PostClaim);

    private void OpenSettleModal() => OpenConfirmActionModal(ManageClaimResources.ConfirmMarkingAsSettled, ManageClaimResources.MarkingAsSettledQuestion, SettleClaim);

    private void OpenConfirmActionModal(string heading, string description, Func<Task> action)
    {
        _confirmActionHeading = heading;
        _confirmActionDescription = description;
        _confirmAction = action;
        _confirmActionModal.IsModalOpen = true;
    }

    private async Task ConfirmAction()
    {
        if (_confirmAction is null || _isSaving) return;
        _isSaving = true;
        await _confirmAction();
        _isSaving = false;
    }

    private async Task DeleteClaim()
    {
        var result = await Mediator.Send(new DeleteClaimRequest(_claim.Id));
        if (result.IsSuccess)
        {
            ToastService.RaiseSuccess(ManageClaimResources.ClaimDeleteSuccessMessage);
            await GetClaim.InvokeAsync();
        }
        else
        {
            ToastService.RaiseError(ManageClaimResources.UnableToDeleteClaimMessage);
        }
    }

    private async Task PostClaim()
    {
        var result = await Mediator.Send(new MarkClaimAsPostedRequest(_claim.Id));
        if (result.IsSuccess)
        {
            ToastService.RaiseSuccess(ManageClaimResources.ClaimPostedSuccessMessage);
        }
        else
        {
            ToastService.RaiseError(result.ErrorPayload);
        }

        await GetClaim.InvokeAsync();
    }

    private async Task SettleClaim()
    {
        var result = await Mediator.Send(new MarkClaimAsSettledRequest(_claim.Id));
        if (result.IsSuccess)
        {
            ToastService.RaiseSuccess(ManageClaimResources.ClaimSettledSuccessMessage);
        }
        else
        {
            ToastService.RaiseError(result.ErrorPayload);
        }

        await GetClaim.InvokeAsync();
    }

    private void NavigateToListing()
    {
        NavManager.NavigateTo("/" + ActiveTenant.TenantIdentifier + "/claims-listing");
    }

    private void ShowActivityLog()
    {
        _activityLogVisible = true;
    }

    private void ShowComments()
    {
        _activityLogVisible = false;
    }

    private string GetQueriedMessage()
    {
        // Only rendered while the claim is Queried, so the workflow and its current step exist.
        var currentStep = _claim.Workflow.Steps!.First(s => s.Id == _claim.Workflow.CurrentStepId);
        var previousStep = _claim.Workflow.Steps!.First();
        return string.Format(ManageClaimResources.ClaimQueried, currentStep.IsCollaboratorStep ? _claim.TradingPartnerName : currentStep.Name, previousStep.Name);
    }

    private void SetMenuCrumb(string claimName)
    {
        if (_menuCrumbSet) return;

        BreadcrumbsState.SetCurrentPage(claimName, Languages.General.Breadcrumbs.Claims);
        _menuCrumbSet = true;
    }
}
