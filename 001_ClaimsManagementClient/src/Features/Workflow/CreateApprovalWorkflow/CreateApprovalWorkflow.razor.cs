/*
 * Drives a page for building a new approval workflow as an ordered list of steps, each tied to a
 * workflow group, marked as a collaborator step, or marked as a trading-partner standing step.
 * When parameters are set it selects the first step, reads a feature flag, checks the caller's
 * permissions and loads the workflow group list. The selected step is held both by index and by
 * reference, and the group picker, modal and toggles edit that shared step object in place. Saving
 * copies the steps into the workflow, sends a create request through the mediator, and on success
 * opens the new workflow's manage page.
 */
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Client.Infrastructure.FeatureFlags;
using ClaimsManagement.Client.Infrastructure.Toast;
using ClaimsManagement.Client.State;
using ClaimsManagement.Client.Features.Permissions;
using Enable.Design.Forms;
using MediatR;
using Microsoft.AspNetCore.Components;
using ClaimsManagement.Shared.Features.Permissions;
using ClaimsManagement.Shared.Features.Workflow.CreateApprovalWorkflow;
using ClaimsManagement.Languages.General;
using ClaimsManagement.Languages.Features.Workflow;
using ClaimsManagement.Shared.Infrastructure.FeatureFlags;
using static ClaimsManagement.Shared.Features.Workflow.CreateApprovalWorkflow.SearchWorkflowGroupUsersRequest;

namespace ClaimsManagement.Client.Features.Workflow.CreateApprovalWorkflow;

public partial class CreateApprovalWorkflow
{
    [CascadingParameter]
    private TenantSettingMapping? ActiveTenant { get; set; }

    [Parameter]
    public string? TenantIdentifier { get; set; }

    private string SaveMessage => _isSaving ? General.Saving : General.Save; 

    private bool _paymentWithholdingEnabled;

    protected override void OnInitialized()
    {
        // Registers this page in the breadcrumb trail once, on first initialisation, rather than
        // on every parameter change.
        BreadcrumbsState.SetCurrentPage(Breadcrumbs.CreateApprovalWorkflow, Breadcrumbs.Config);
    }

    protected override async Task OnParametersSetAsync()
    {
        // Runs before the first await so the name field is bound to the draft step before the
        // first render that uses it.
        SelectStep(0);

        _paymentWithholdingEnabled = await FeatureFlagService.IsEnabled(FeatureFlagNames.PaymentWithholding);

        // The permission check is skipped when no tenant is cascaded, so without a tenant the page
        // stays open to any user.
        if (ActiveTenant != null)
            await GetPermissions();
        await GetWorkflowGroups(string.Empty);
    }

    private async Task GetPermissions()
    {
        var result = await PermissionsService.GetPermissionsForTenant(ActiveTenant);

        var userType = result.UserType;

        // Only tenant and platform admins may build workflows; anyone else is sent to the
        // tenant home page.
        if (userType != UserType.TenantAdmin && userType != UserType.PlatformAdmin)
            NavigateToHome();
    }

    private readonly bool _isSaving = false;
    private bool _showWorkflowGroupModal = false;

    private AutoFillSearch? _groupsSearch;
    private AutoFillSearch.DropdownItem[] _workflowGroups = Array.Empty<AutoFillSearch.DropdownItem>();
    private ICollection<User> _groupUsers = new List<User>();

    /// <summary>
    /// Starts with one placeholder step whose group id is Guid.Empty; elsewhere the code treats
    /// Guid.Empty as "no group chosen yet".
    /// </summary>
    private readonly List<ApprovalWorkflowStep> _currentSteps = new()
    {
        new ApprovalWorkflowStep(string.Empty, new ApprovalWorkflowStepWorkflowGroup(Guid.Empty, WorkflowShared.SelectWorkflowGroup), false, false)
    };

    private int _selectedStep = 0;

    private string _workflowGroupUsersSearchTerm = string.Empty;

    /// <summary>
    /// Refers to the same object as _currentSteps[_selectedStep], so edits made through it change
    /// the list entry directly.
    /// </summary>
    private ApprovalWorkflowStep _selectedWorkflowStep = null!;
    private readonly ApprovalWorkflow _workflow = ApprovalWorkflow.DefaultApprovalWorkflow;
    [Inject]
    private IFeatureFlagService FeatureFlagService { get; set; } = null!;

    [Inject]
    private IPermissionsService PermissionsService { get; set; } = null!;

    [Inject]
    private NavigationManager NavManager { get; set; } = null!;

    [Inject]
    private IMediator Mediator { get; set; } = null!;

    [Inject]
    private EnableToastService ToastService { get; set; } = null!;

    [Inject]
    private BreadcrumbsState BreadcrumbsState { get; set; } = null!;

    private void AddStep()
    {
        _currentSteps.Add(new ApprovalWorkflowStep(string.Empty, new ApprovalWorkflowStepWorkflowGroup(Guid.Empty, WorkflowShared.SelectWorkflowGroup), false, false));
    }

    private void RemoveStep()
    {
        // Removes whichever step is selected, then moves the selection back to the first step.
        _currentSteps.RemoveAt(_selectedStep);

        SelectStep(0);
        StateHasChanged();
    }

    private async Task GetWorkflowGroups(string searchTerm)
    {
        var request = new SearchWorkflowGroupsRequest(searchTerm);

        var result = await Mediator.Send(request);
        // On failure the previous dropdown items are kept rather than cleared.
        if (result.IsSuccess)
            _workflowGroups = result.Payload.Select(g => new AutoFillSearch.DropdownItem(g.Id.ToString(), g.Name)).ToArray();
    }

    private void SelectStep(int index)
    {
        _selectedStep = index;
        _selectedWorkflowStep = _currentSteps[_selectedStep];

        StateHasChanged();
    }

    private async Task OnWorkflowGroupSelected(AutoFillSearch.DropdownItem item)
    {
        // The dropdown carries ids as strings, so the id is parsed back into a Guid; picking a
        // group also clears the collaborator flag and resets the user search.
        _selectedWorkflowStep.WorkflowGroup = new ApprovalWorkflowStepWorkflowGroup(Guid.Parse(item.Id), item.Name);
        _selectedWorkflowStep.IsCollaboratorStep = false;
        _workflowGroupUsersSearchTerm = string.Empty;

        await GetSelectedWorkflowGroupUsers();
    }

    private async Task GetSelectedWorkflowGroupUsers()
    {
        var request = new SearchWorkflowGroupUsersRequest(_selectedWorkflowStep.WorkflowGroup.Id, _workflowGroupUsersSearchTerm);

        var result = await Mediator.Send(request);
        if (result.IsSuccess)
            _groupUsers = result.Payload;
    }

    private async Task OnOpenModal()
    {
        // A placeholder group has no users to fetch, so the modal opens with an empty user list.
        if (_selectedWorkflowStep.WorkflowGroup.Id != Guid.Empty)
        {
            await GetSelectedWorkflowGroupUsers(); 
        }
        else
        {
            _groupUsers = new List<User>();
        }

        _showWorkflowGroupModal = true;
    }

    private void OnModalSave()
    {
        // Since the selected step is the list entry itself, this write-back only matters if the
        // reference was replaced.
        _currentSteps[_selectedStep] = _selectedWorkflowStep;
    }

    private void MoveStepUp(int stepToMove)
    {
        // Index 0 never moves and nothing moves into it: moving index 1 up is refused, so the
        // first step stays fixed.
        if (stepToMove <= 1) return;

        (_currentSteps[stepToMove - 1], _currentSteps[stepToMove]) = (_currentSteps[stepToMove], _currentSteps[stepToMove - 1]);

        // Keeps the selection on the selected step: if step 3 is selected and moves up, the
        // selection becomes 2; if step 2 is selected and step 3 moves up past it, it becomes 3.
        if (_selectedStep == stepToMove)
            _selectedStep--;
        else if (_selectedStep == stepToMove - 1)
            _selectedStep++;
    }

    /// <summary>
    /// Moving down is refused for the last step, which has nothing below, and for index 0, which
    /// stays first; so with 4 steps only indexes 1 and 2 move down.
    /// </summary>
    private void MoveStepDown(int stepToMove)
    {
        if (stepToMove >= _currentSteps.Count - 1 || stepToMove == 0) return;

        (_currentSteps[stepToMove + 1], _currentSteps[stepToMove]) = (_currentSteps[stepToMove], _currentSteps[stepToMove + 1]);

        if (_selectedStep == stepToMove)
            _selectedStep++;
        else if (_selectedStep == stepToMove + 1)
            _selectedStep--;
    }

    private async Task SaveWorkflow()
    {
        // Builds a new step object for each current step, so the saved workflow does not share
        // step instances with the editor.
        _workflow.Steps = _currentSteps.Select(s => new ApprovalWorkflowStep(s.Name, s.WorkflowGroup, s.IsCollaboratorStep, s.IsTradingPartnerStandingStep));

        var request = new CreateApprovalWorkflowRequest(_workflow);

        var result = await Mediator.Send(request);

        if (result.IsSuccess)
        {
            ToastService.RaiseSuccess(WorkflowShared.ApprovalWorkflowSavedMessage);
            // The payload is the new workflow's id, used to build the manage page route.
            NavigateToManagePage(result.Payload);
        }
        else
        {
            ToastService.RaiseError(WorkflowShared.UnableToSaveApprovalWorkflowMessage);
        }
    }

    /// <summary>
    /// Collaborator and trading-partner standing are kept mutually exclusive: turning collaborator
    /// on clears trading-partner standing and sets the group to null, while turning it off restores
    /// the placeholder group and keeps trading-partner standing as it was.
    /// </summary>
    private void HandleCollaboratorStepToggle(bool isCollaboratorStep)
    {
        _currentSteps[_selectedStep].IsCollaboratorStep = isCollaboratorStep;
        _selectedWorkflowStep.WorkflowGroup = isCollaboratorStep ? null! : new ApprovalWorkflowStepWorkflowGroup(Guid.Empty, WorkflowShared.SelectWorkflowGroup);
        _currentSteps[_selectedStep].IsTradingPartnerStandingStep = !isCollaboratorStep && _currentSteps[_selectedStep].IsTradingPartnerStandingStep;
    }

    private void HandleTradingPartnerStandingStepToggle(bool isTradingPartnerStandingStep)
    {
        _currentSteps[_selectedStep].IsTradingPartnerStandingStep = isTradingPartnerStandingStep;
        // Mirrors the collaborator toggle: enabling trading-partner standing clears the
        // collaborator flag, disabling it leaves that flag untouched.
        _currentSteps[_selectedStep].IsCollaboratorStep = !isTradingPartnerStandingStep && _currentSteps[_selectedStep].IsCollaboratorStep;

        // A standing step with no name is given the default standing name, but a name the user
        // already typed is kept.
        if (isTradingPartnerStandingStep && string.IsNullOrEmpty(_currentSteps[_selectedStep].Name))
            _currentSteps[_selectedStep].Name = WorkflowShared.TradingPartnerStanding;
    }

    private void NavigateToListing()
    {
        // Every route is prefixed with the tenant identifier from the route parameter.
        NavManager.NavigateTo($"/{TenantIdentifier}/workflow");
    }

    private void NavigateToHome()
    {
        NavManager.NavigateTo($"/{TenantIdentifier}");
    }

    private void NavigateToManagePage(Guid id)
    {
        // Opens the manage page for the workflow whose id the create request returned.
        NavManager.NavigateTo($"/{TenantIdentifier}/workflow/{id}");
    }

}
