/*
 * Code-behind for a Blazor page that creates a workflow group for the active tenant. When
 * parameters are set, it checks the caller's permissions, sending anyone other than a tenant or
 * platform admin to the tenant home, and then loads users through MediatR. Saving trims the name,
 * attaches the selected users' ids, asks the server whether the name is taken, and only then sends
 * the create request. Every outcome raises a toast, and a successful create navigates to the
 * workflow listing.
 */
using ClaimsManagement.Client.Features.Permissions;
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Client.Infrastructure.Toast;
using ClaimsManagement.Client.State;
using ClaimsManagement.Languages.General;
using ClaimsManagement.Shared.Features.Workflow.CreateWorkflowGroup;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace ClaimsManagement.Client.Features.Workflow.CreateWorkflowGroup;

[Authorize]
[Route("/{TenantIdentifier}/workflow/groups/create")]
public partial class CreateWorkflowGroup
{
	[CascadingParameter]
	private TenantSettingMapping ActiveTenant { get; set; } = null!;

	[Parameter]
	public string TenantIdentifier { get; set; } = string.Empty;

	private string SaveMessage => _isSaving ? General.Saving : General.Save;

	/// <summary>
	/// Saving is blocked while a save is in flight, and also when the user list is empty, for
	/// example after a failed or empty search.
	/// </summary>
	private bool SaveButtonDisabled => _isSaving || !_allUsers.Any();

	private string _searchTerm = string.Empty;

	private ICollection<SearchUsersRequest.User> _allUsers = new List<SearchUsersRequest.User>();

	private List<SearchUsersRequest.User> _selectedUsers = new List<SearchUsersRequest.User>();

	private bool _errorRetrievingUsers;

	/// <summary>
	/// AddWorkflowGroup mutates this object in place; readonly fixes only the reference.
	/// </summary>
	private readonly WorkflowGroup _workflowGroup = WorkflowGroup.DefaultWorkflowGroup;

	private bool _isSaving;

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

	protected override void OnInitialized()
	{
		BreadcrumbsState.SetCurrentPage(ClaimsManagement.Languages.General.Breadcrumbs.CreateWorkflowGroup, ClaimsManagement.Languages.General.Breadcrumbs.Config);
	}

	protected override async Task OnParametersSetAsync()
	{
		// The permission check is skipped until a tenant has cascaded in, but users are still
		// loaded.
		if (ActiveTenant != null)
		{
			await GetPermissions();
		}
		await GetUsers();
	}

	private async Task GetPermissions()
	{
		var result = await PermissionsService.GetPermissionsForTenant(ActiveTenant);
		var userType = result.UserType;
		if (userType != ClaimsManagement.Shared.Features.Permissions.UserType.TenantAdmin && userType != ClaimsManagement.Shared.Features.Permissions.UserType.PlatformAdmin)
		{
			NavigateToHome();
		}
	}

	private async Task GetUsers()
	{
		SearchUsersRequest request = new SearchUsersRequest(_searchTerm);
		var result = await Mediator.Send(request);
		if (result.IsSuccess)
		{
			_allUsers = result.Payload;
			StateHasChanged();
		}
		else
		{
			// StateHasChanged is not called here, because the render that follows
			// OnParametersSetAsync shows the flag.
			_errorRetrievingUsers = true;
		}
	}

	private async Task AddWorkflowGroup()
	{
		_isSaving = true;
		_workflowGroup.TenantId = ActiveTenant.Id;
        _workflowGroup.Name = _workflowGroup.Name.Trim();
		// Select is lazy, so Users holds a deferred query over _selectedUsers that is evaluated
		// only when it is enumerated or serialized.
		_workflowGroup.Users = _selectedUsers.Select((SearchUsersRequest.User u) => u.Id);
		var duplicateNameResult = await Mediator.Send(new CheckDuplicateWorkflowGroupNamesOnCreateRequest(_workflowGroup.Name));
		// A failed duplicate check aborts the save as a validation error, and a true payload means
		// the name already exists.
		if (duplicateNameResult.IsError)
		{
			_isSaving = false;
			ToastService.RaiseError(ClaimsManagement.Languages.Features.Workflow.ManageWorkflowGroup.ManageWorkflowGroup.WorkflowGroupNameValidationErrorMessage);
			return;
		}
		if (duplicateNameResult.IsSuccess && duplicateNameResult.Payload)
		{
			_isSaving = false;
			ToastService.RaiseError(ClaimsManagement.Languages.Features.Workflow.ManageWorkflowGroup.ManageWorkflowGroup.WorkflowGroupNameExistsMessage);
			return;
		}
		var result = await Mediator.Send(new CreateWorkflowGroupRequest(_workflowGroup));
		// The flag is cleared before the result is checked, so the button re-enables whether or
		// not the create succeeded.
		_isSaving = false;
		if (result.IsSuccess)
		{
			ToastService.RaiseSuccess(ClaimsManagement.Languages.Features.Workflow.ManageWorkflowGroup.ManageWorkflowGroup.WorkflowGroupSavedMessage);
			NavigateToListing();
		}
		else
		{
			ToastService.RaiseError(ClaimsManagement.Languages.Features.Workflow.ManageWorkflowGroup.ManageWorkflowGroup.UnableToSaveWorkflowGroupMessage);
		}
	}

	private void NavigateToListing()
	{
		NavManager.NavigateTo("/" + TenantIdentifier + "/workflow", false, false);
	}

	private void NavigateToHome()
	{
		NavManager.NavigateTo("/" + TenantIdentifier, false, false);
	}
}
