/*
 * Edits one tenant's approval workflow. Each time parameters are set, it reads the
 * payment-withholding flag, checks the user's admin role, then loads the workflow and the group
 * list through MediatR and rebuilds the ordered step list. The editor works on _currentSteps, and
 * _selectedStep and _selectedWorkflowStep point at the same step object. Any handler that changes
 * the list or the selection must keep those two in line, either through SelectStep or the index
 * updates in the move methods. Saving and deleting each set a confirmation flag before any request
 * is sent, and their results are shown as toasts.
 */
using ClaimsManagement.Client.Features.Permissions;
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Client.Infrastructure.FeatureFlags;
using ClaimsManagement.Client.Infrastructure.Toast;
using ClaimsManagement.Client.State;
using ClaimsManagement.Shared.Features.Permissions;
using ClaimsManagement.Shared.Features.Workflow.ManageApprovalWorkflow;
using ClaimsManagement.Shared.Infrastructure.FeatureFlags;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Enable.Design.Forms;
using WorkflowLanguages = ClaimsManagement.Languages.Features.Workflow.ManageApprovalWorkflow.ManageApprovalWorkflow;
using SharedLanguages = ClaimsManagement.Languages.Features.Workflow.WorkflowShared;
using General = ClaimsManagement.Languages.General.General;
using Breadcrumbs = ClaimsManagement.Languages.General.Breadcrumbs;

namespace ClaimsManagement.Client.Features.Workflow.ManageApprovalWorkflow;

[Authorize]
[Route("/{TenantIdentifier}/workflow/{ApprovalWorkflowId:guid}")]
public partial class ManageApprovalWorkflow : ComponentBase {
    [CascadingParameter] private TenantSettingMapping ActiveTenant { get; set; }
    [Parameter] public string TenantIdentifier { get; set; }
    [Parameter] public Guid? ApprovalWorkflowId { get; set; }
    [Inject] private IFeatureFlagService FeatureFlagService { get; set; }
    [Inject] private IPermissionsService PermissionsService { get; set; }
    [Inject] private NavigationManager NavManager { get; set; }
    [Inject] private IMediator Mediator { get; set; }
    [Inject] private EnableToastService ToastService { get; set; }
    [Inject] private BreadcrumbsState BreadcrumbsState { get; set; }

    private bool _paymentWithholdingEnabled;
    private bool _isSaving;
    private bool _isLoading;
    private bool _showSaveCheck;
    private bool _showWorkflowGroupModal;
    /// <summary>
    /// Dropdown items hold each group's Guid as a string Id, which OnWorkflowGroupSelected parses
    /// back with Guid.Parse.
    /// </summary>
    private AutoFillSearch.DropdownItem[] _workflowGroups = new List<AutoFillSearch.DropdownItem>().ToArray();
    private ICollection<SearchWorkflowGroupUsersRequest.User> _groupUsers = new List<SearchWorkflowGroupUsersRequest.User>();

    private AutoFillSearch? _groupsSearch;


    private string SaveMessage => _isSaving ? General.Saving : General.Save;

    /// <summary>
    /// Starts with one placeholder step so that SelectStep(0) in OnInitialized has an element to
    /// read before the workflow loads.
    /// </summary>
    private List<ApprovalWorkflowStep> _currentSteps = new() {
        new ApprovalWorkflowStep(SharedLanguages.SelectWorkflowGroup, new ApprovalWorkflowStepWorkflowGroup(Guid.Empty, SharedLanguages.SelectWorkflowGroup), false, false)
    };

    private int _selectedStep;
    private bool _isDeleting;
    private string _workflowGroupUsersSearchTerm = string.Empty;
    private readonly ApprovalWorkflow _workflow = ApprovalWorkflow.DefaultApprovalWorkflow;
    /// <summary>
    /// Set by SelectStep. Steps are mutated through the list indexer elsewhere, so the step type is
    /// a reference type and this field is the same object as _currentSteps[_selectedStep]; edits
    /// through either one show in both.
    /// </summary>
    private ApprovalWorkflowStep _selectedWorkflowStep = null!;

    protected override void OnInitialized() {
        BreadcrumbsState.SetCurrentPage(Breadcrumbs.ManageApprovalWorkflow, Breadcrumbs.Config);
        // Needed before the first render, because _selectedWorkflowStep is null until this runs.
        SelectStep(0);
    }
    
    /// <summary>
    /// Runs on every parameter change, so routing to another workflow Id reloads the steps and
    /// resets the selection to step 0.
    /// </summary>
    protected override async Task OnParametersSetAsync() {
        _paymentWithholdingEnabled = await FeatureFlagService.IsEnabled(FeatureFlagNames.PaymentWithholding);
        _isLoading = true;

        // The permission check is skipped while no tenant has been cascaded.
        if (ActiveTenant != null) {
            await GetPermissions();
        }

        if (!ApprovalWorkflowId.HasValue) {
            NavigateToListing();
        }

        await GetApprovalWorkflow();
        await GetWorkflowGroups();

        _isLoading = false;
        // Loading replaces _currentSteps with new objects, so the selection is rebuilt to point
        // into the new list.
        SelectStep(0);
    }

    private async Task GetPermissions() {
        UserPermissions permissions = await PermissionsService.GetPermissionsForTenant(ActiveTenant);
        // Only platform and tenant admins stay on the page; any other user type is sent to the
        // tenant home.
        if (permissions.UserType is not (UserType.PlatformAdmin or UserType.TenantAdmin)) {
            NavigateToHome();
        }
    }

    private void AddStep() {
        // New steps go at the end with no name and the Guid.Empty placeholder group, which
        // OnOpenModal treats as no group chosen.
        _currentSteps.Add(new ApprovalWorkflowStep(string.Empty, new ApprovalWorkflowStepWorkflowGroup(Guid.Empty, SharedLanguages.SelectWorkflowGroup), false, false));
    }

    private void RemoveStep() {
        // Removes whichever step is selected, then the selection falls back to step 0.
        _currentSteps.RemoveAt(_selectedStep);
        SelectStep(0);
        StateHasChanged();
    }

    private async Task GetApprovalWorkflow() {
        _isLoading = true;
        var request = new GetApprovalWorkflowRequest(ApprovalWorkflowId!.Value);
        var result = await Mediator.Send(request);

        // A failed request leaves the current steps as they were. A success with no payload sends
        // the user back to the listing.
        if (result.IsSuccess) {

            if (result.Payload is null) {
                NavigateToListing();
                return;
            }

            _workflow.Name = result.Payload.Name;
            // A step with no group keeps a null group, the same state HandleCollaboratorStepToggle
            // gives collaborator steps.
            _currentSteps = result.Payload.Steps.Select(s => new ApprovalWorkflowStep(s.Name,
                s.Group != null ? new ApprovalWorkflowStepWorkflowGroup(s.Group.Id, s.Group.Name) : null,
                s.IsCollaboratorStep,
                s.IsTradingPartnerStandingStep)).ToList();
        }

        _isLoading = false;
    }

    private async Task GetWorkflowGroups(string searchTerm = "") {
        var searchApprovalWorkflowGroups = new SearchWorkflowGroupsRequest(searchTerm);
        var result = await Mediator.Send(searchApprovalWorkflowGroups);

        if (result.IsSuccess) {
            _workflowGroups = result.Payload.Select(g =>
                new AutoFillSearch.DropdownItem(g.Id.ToString(), g.Name)).ToArray();
        }
    }

    private void SelectStep(int index) {
        _selectedStep = index;
        _selectedWorkflowStep = _currentSteps[_selectedStep];
        StateHasChanged();
    }

    private async Task OnWorkflowGroupSelected(AutoFillSearch.DropdownItem item) {
        // Picking a group makes this a group step, so the collaborator flag is cleared. The search
        // term is reset so the user list covers the whole new group.
        _selectedWorkflowStep.WorkflowGroup = new ApprovalWorkflowStepWorkflowGroup(Guid.Parse(item.Id), item.Name);
        _selectedWorkflowStep.IsCollaboratorStep = false;
        _workflowGroupUsersSearchTerm = string.Empty;
        await GetSelectedWorkflowGroupUsers();
    }

    private async Task GetSelectedWorkflowGroupUsers() {
        // Filters the selected step's group users by the current search term; on failure the
        // previous list is kept.
        var getGroupUsers = new SearchWorkflowGroupUsersRequest(_selectedWorkflowStep.WorkflowGroup.Id, _workflowGroupUsersSearchTerm);
        var result = await Mediator.Send(getGroupUsers);

        if (result.IsSuccess) {
            _groupUsers = result.Payload;
        }
    }

    private async Task OnOpenModal() {
        // Guid.Empty marks the placeholder group, so there are no users to fetch and the list is
        // emptied instead.
        if (_selectedWorkflowStep.WorkflowGroup.Id != Guid.Empty) {
            await GetSelectedWorkflowGroupUsers();
        }
        else {
            _groupUsers = new List<SearchWorkflowGroupUsersRequest.User>();
        }

        _showWorkflowGroupModal = true;
    }

    private void OnModalSave() {
        // Writes the edited step back at the selected index; while the selection is in line, this
        // stores the same object the list already holds.
        _currentSteps[_selectedStep] = _selectedWorkflowStep;
    }

    /// <summary>
    /// Step 0 is the fixed draft step and index 1 is the highest a movable step can go, so both
    /// return unchanged. For example, moving index 3 swaps it with index 2. The selection index
    /// follows the selected step, whichever of the two it is.
    /// </summary>
    private void MoveStepUp(int stepToMove) {

        if (stepToMove <= 1) {
            return;
        }

        (_currentSteps[stepToMove - 1], _currentSteps[stepToMove]) = (_currentSteps[stepToMove], _currentSteps[stepToMove - 1]);

        if (_selectedStep == stepToMove) {
            _selectedStep--;
        } else if (_selectedStep == stepToMove - 1) {
            _selectedStep++;
        }
    }

    /// <summary>
    /// Refuses the last step, which has nowhere to go, and step 0, which never moves. The selection
    /// index follows the selected step, moved or displaced, so the editor pane stays on it.
    /// </summary>
    private void MoveStepDown(int stepToMove) {

        // With four steps, index 3 is refused. Moving index 1 swaps it with index 2, and a
        // selection at 2 drops to 1.
        if (stepToMove >= _currentSteps.Count - 1 || stepToMove == 0) {
            return;
        }

        (_currentSteps[stepToMove + 1], _currentSteps[stepToMove]) = (_currentSteps[stepToMove], _currentSteps[stepToMove + 1]);

        if (_selectedStep == stepToMove) {
            _selectedStep++;
        } else if (_selectedStep == stepToMove + 1) {
            _selectedStep--;
        }
    }

    /// <summary>
    /// Submitting the form only opens the confirmation dialog; the save runs from SaveConfirmed.
    /// </summary>
    private void CheckSave() {
        _showSaveCheck = true;
    }

    private void SaveCancelled() {
        _showSaveCheck = false;
    }

    private async Task SaveConfirmed() {
        // Hides the dialog before the request so it does not stay open while saving.
        _showSaveCheck = false;
        await SaveWorkflow();
    }

    private async Task SaveWorkflow() {
        _isSaving = true;
        // Steps are sent in list order, so the order set by the move methods is the order saved;
        // step 0 is included.
        _workflow.Steps = _currentSteps.Select(s => 
            new ApprovalWorkflowStep(s.Name,
                               s.WorkflowGroup,
                               s.IsCollaboratorStep,
                               s.IsTradingPartnerStandingStep));

        var command = new UpdateApprovalWorkflowRequest(ApprovalWorkflowId!.Value, _workflow);
        var result = await Mediator.Send(command);

        if (result.IsSuccess) {
            ToastService.RaiseSuccess(SharedLanguages.ApprovalWorkflowSavedMessage);
        } else {
            ToastService.RaiseError(SharedLanguages.UnableToSaveApprovalWorkflowMessage);
        }
        // Cleared in both outcomes so SaveMessage goes back from the saving text to the save text.
        _isSaving = false;
    }

    private void DeleteApprovalWorkflow() {
        // Only raises the confirmation flag; DeleteConfirmed sends the request.
        _isDeleting = true;
    }

    private void CancelDelete() {
        _isDeleting = false;
    }

    private async Task DeleteConfirmed() {
        _isDeleting = true;
        var command = new DeleteApprovalWorkflowRequest(ApprovalWorkflowId!.Value);
        var result = await Mediator.Send(command);

        if (result.IsSuccess) {
            ToastService.RaiseSuccess(WorkflowLanguages.ApprovalWorkflowDeleteSuccessMessage);
            // Only a successful delete leaves the page; on failure the user stays and sees an
            // error toast.
            NavigateToListing();
        } else {
            ToastService.RaiseError(WorkflowLanguages.UnableToDeleteApprovalWorkflowMessage);
        }
    }

    /// <summary>
    /// Collaborator and trading-partner-standing are exclusive. Turning collaborator on sets the
    /// group to null and clears the standing flag. Turning it off restores the placeholder group
    /// and leaves standing as it was. For example, toggling on with standing true gives
    /// collaborator true, group null, standing false.
    /// </summary>
    private void HandleCollaboratorStepToggle(bool isCollaboratorStep) {
        _currentSteps[_selectedStep].IsCollaboratorStep = isCollaboratorStep;
        _selectedWorkflowStep.WorkflowGroup = isCollaboratorStep ? null! : new ApprovalWorkflowStepWorkflowGroup(Guid.Empty, SharedLanguages.SelectWorkflowGroup);
        _currentSteps[_selectedStep].IsTradingPartnerStandingStep = !isCollaboratorStep && _currentSteps[_selectedStep].IsTradingPartnerStandingStep;
    }

    /// <summary>
    /// The reverse rule applies: turning standing on clears collaborator, and turning it off leaves
    /// collaborator untouched.
    /// </summary>
    private void HandleTradingPartnerStandingStepToggle(bool isTradingPartnerStandingStep) {
        _currentSteps[_selectedStep].IsTradingPartnerStandingStep = isTradingPartnerStandingStep;
        _currentSteps[_selectedStep].IsCollaboratorStep = !isTradingPartnerStandingStep && _currentSteps[_selectedStep].IsCollaboratorStep;
        // Names an unnamed step after the standing type, but never overwrites a name the user
        // gave.
        if (isTradingPartnerStandingStep && String.IsNullOrEmpty(_currentSteps[_selectedStep].Name)) {
            _currentSteps[_selectedStep].Name = SharedLanguages.TradingPartnerStanding;
        }
    }

    private void NavigateToListing() {
        // The listing is the tenant's workflow root, which is this page's route without the Id.
        NavManager.NavigateTo($"/{TenantIdentifier}/workflow");
    }

    private void NavigateToHome() {
        NavManager.NavigateTo($"/{TenantIdentifier}");
    }
}
