/*
 * Renders a page for editing or deleting one workflow group of a tenant, built with a
 * RenderTreeBuilder instead of markup. On each parameter pass it checks the caller's tenant
 * permissions, loads the user list through MediatR, then loads the group and marks its members as
 * selected in that list. Saving trims the name, asks whether the name is already taken, and only
 * then sends the save request. Deletion is refused while the group is assigned to a workflow and
 * otherwise goes through a confirmation dialog. Private flags hold the loading, saving, deleting
 * and error state that the render methods read on every render.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using Blazored.FluentValidation;
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Client.Features.Permissions;
using ClaimsManagement.Client.Infrastructure.Toast;
using ClaimsManagement.Client.State;
using ClaimsManagement.Shared.Features.Permissions;
using ClaimsManagement.Shared.Features.Shared;
using ClaimsManagement.Shared.Features.Workflow.ManageWorkflowGroup;
using Enable.Design.Grids.Listing;
using Enable.Design.Grids.Shared;
using Enable.Design.Modal;
using Enable.EnumDisplayName;
using Humanizer;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using General = ClaimsManagement.Languages.General.General;
using Breadcrumbs = ClaimsManagement.Languages.General.Breadcrumbs;
using ManageWorkflowGroupLanguage = ClaimsManagement.Languages.Features.Workflow.ManageWorkflowGroup.ManageWorkflowGroup;

namespace ClaimsManagement.Client.Features.Workflow.ManageWorkflowGroup;

/// <summary>
/// The route takes the tenant identifier as a path segment, and a group id that must parse as a
/// guid for the route to match at all.
/// </summary>
[Authorize]
[Route("/{" + nameof(TenantIdentifier) + "}/workflow/groups/" + "{" + nameof(WorkflowGroupId) + ":guid}")]
public class ManageWorkflowGroup : ComponentBase
{
    [Inject] private IPermissionsService PermissionsService { get; set; } = default!;
    [Inject] private NavigationManager NavManager { get; set; } = default!;
    [Inject] private IMediator Mediator { get; set; } = default!;
    [Inject] private EnableToastService ToastService { get; set; } = default!;
    [Inject] private BreadcrumbsState BreadcrumbsState { get; set; } = default!;
    /// <summary>
    /// Cascaded from a parent component; when it is null the permission check in
    /// OnParametersSetAsync is skipped.
    /// </summary>
    [CascadingParameter] private TenantSettingMapping ActiveTenant { get; set; } = default!;
    [Parameter] public string TenantIdentifier { get; set; } = default!;
    [Parameter] public Guid? WorkflowGroupId { get; set; }

    /// <summary>
    /// The Save button's label and aria-label switch to the saving text while a save request is in
    /// flight.
    /// </summary>
    private string SaveMessage => _isSaving ? General.Saving : General.Save;
    private bool _isLoadingWorkflowGroup;
    private bool _errorRetrievingWorkflowGroup;
    private bool _isSaving;
    private bool _errorRetrievingUsers;
    /// <summary>
    /// The button is disabled while saving, or when the user list has loaded but is empty. While
    /// _allUsers is still null, before the first successful search, only _isSaving can disable it.
    /// </summary>
    private bool SaveButtonDisabled => _isSaving || (_allUsers is not null && !_allUsers.Any());
    private bool _isDeleting;
    private bool _assignedToWorkflow;
    private string _searchTerm = string.Empty;
    /// <summary>
    /// Stays null until the first successful user search, so the render code checks it before
    /// building the user listing.
    /// </summary>
    private ICollection<SearchUsersRequest.User> _allUsers = default!;
    /// <summary>
    /// Handed to the Listing as its selection and replaced through SelectedItemsChanged;
    /// SaveWorkflowGroup reads member ids from it.
    /// </summary>
    private List<SearchUsersRequest.User> _selectedUsers = new();
    /// <summary>
    /// The EditForm model. The field is readonly, so name and member changes are written into this
    /// same instance and the form's EditContext keeps pointing at it.
    /// </summary>
    private readonly WorkflowGroup _workflowGroup = WorkflowGroup.DefaultWorkflowGroup;

    /// <summary>
    /// Sequence numbers are fixed per frame so Blazor can diff renders. The main area shows the
    /// header, any load errors and the form, followed by a control bar with Save, Cancel and Delete
    /// and then the delete confirmation dialog.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "grow p-8 overflow-y-auto");
        builder.OpenElement(2, "h1");
        builder.AddContent(3, ManageWorkflowGroupLanguage.Header);
        builder.CloseElement();

        // A failed group load shows its message but does not hide the form; only a failed user
        // load replaces the form below.
        if (_errorRetrievingWorkflowGroup)
        {
            builder.OpenElement(4, "h3");
            builder.AddAttribute(5, "class", "error-messages");
            builder.AddContent(6, ManageWorkflowGroupLanguage.UnableToRetrieveWorkflowGroupMessage);
            builder.CloseElement();
        }

        if (_errorRetrievingUsers)
        {
            builder.OpenElement(7, "h3");
            builder.AddAttribute(8, "class", "error-messages");
            builder.AddContent(9, ManageWorkflowGroupLanguage.UnableToRetrieveUsersMessage);
            builder.CloseElement();
        }
        else
        {
            // DisplayOnceLoaded receives the group-loading flag and wraps the form as its child
            // content.
            builder.OpenComponent<DisplayOnceLoaded>(10);
            builder.AddComponentParameter(11, "LoadingWhile", _isLoadingWorkflowGroup);
            builder.AddComponentParameter(12, "ChildContent", (RenderFragment)RenderWorkflowGroupForm);
            builder.CloseComponent();
        }

        builder.CloseElement();

        builder.OpenElement(72, "div");
        builder.AddAttribute(73, "class", "eds-control-region py-4 px-8 justify-between");
        builder.OpenElement(74, "div");
        builder.AddAttribute(75, "class", "space-x-4");

        builder.OpenElement(76, "button");
        builder.AddAttribute(77, "class", "eds-button eds-button--prominent");
        // The Save button sits outside the EditForm. The HTML form attribute ties it to the form
        // whose id is addWorkflowGroupForm, so clicking it submits that form, and
        // SaveWorkflowGroup runs only if validation passes.
        builder.AddAttribute(78, "form", "addWorkflowGroupForm");
        builder.AddAttribute(79, "Disabled", SaveButtonDisabled);
        builder.AddAttribute(80, "type", "submit");
        builder.AddAttribute(81, "aria-label", SaveMessage);
        builder.AddContent(82, SaveMessage);
        builder.CloseElement();

        builder.OpenElement(84, "button");
        builder.AddAttribute(85, "class", "eds-button");
        builder.AddAttribute(86, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToListing));
        builder.AddAttribute(87, "type", "submit");
        builder.AddAttribute(88, "aria-label", General.Cancel);
        builder.AddContent(89, General.Cancel);
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(91, "button");
        builder.AddAttribute(92, "class", "eds-button");
        // Clicking Delete only runs DeleteWorkflowGroup, which either warns or opens the dialog;
        // nothing is deleted until the dialog is confirmed.
        builder.AddAttribute(93, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteWorkflowGroup));
        builder.AddAttribute(94, "aria-label", General.Delete);
        builder.AddAttribute(95, "id", "delete-button");
        builder.AddContent(96, General.Delete);
        builder.CloseElement();

        builder.CloseElement();

        // The dialog is bound two-way to _isDeleting: Enabled shows it, and EnabledChanged writes
        // back the value the dialog reports when it closes itself.
        builder.OpenComponent<SaveDialog>(98);
        builder.AddComponentParameter(99, "Enabled", _isDeleting);
        builder.AddComponentParameter(100, "EnabledChanged", EventCallback.Factory.Create<bool>(this, (bool value) => { _isDeleting = value; }));
        builder.AddComponentParameter(101, "ChildContent", (RenderFragment)RenderDeleteDialog);
        builder.CloseComponent();
    }

    /// <summary>
    /// The form id must match the form attribute on the Save button, or that button will no longer
    /// submit it.
    /// </summary>
    private void RenderWorkflowGroupForm(RenderTreeBuilder builder)
    {
        builder.OpenComponent<EditForm>(13);
        builder.AddAttribute(14, "id", "addWorkflowGroupForm");
        builder.AddAttribute(15, "class", "eds-stack eds-spacing--4");
        builder.AddComponentParameter(16, nameof(EditForm.Model), _workflowGroup);
        builder.AddComponentParameter(17, nameof(EditForm.OnValidSubmit), EventCallback.Factory.Create<EditContext>(this, SaveWorkflowGroup));
        // The EditContext passed to the child content is ignored; RenderFormContent reads the
        // component's fields directly.
        builder.AddComponentParameter(18, nameof(EditForm.ChildContent), (RenderFragment<EditContext>)(context => RenderFormContent));
        builder.CloseComponent();
    }

    private void RenderFormContent(RenderTreeBuilder builder)
    {
        // Adds FluentValidation validation to the form's EditContext, which decides whether
        // OnValidSubmit fires.
        builder.OpenComponent<FluentValidationValidator>(19);
        builder.CloseComponent();

        builder.OpenElement(21, "fieldset");
        builder.AddAttribute(22, "class", "eds-fieldset px-0");
        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "eds-grid-form eds-grid--size-65 mb-2");
        builder.OpenElement(25, "div");
        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "eds-form-group");

        builder.OpenElement(28, "label");
        builder.AddAttribute(29, "class", "block eds-input__label");
        builder.AddAttribute(30, "for", "name");
        builder.AddContent(31, General.Name);
        builder.CloseElement();

        builder.OpenComponent<InputText>(33);
        builder.AddAttribute(34, "class", "eds-input");
        builder.AddAttribute(35, "id", "name");
        builder.AddComponentParameter(36, nameof(InputText.DisplayName), General.Name);
        builder.AddComponentParameter(37, nameof(InputText.Value), _workflowGroup.Name);
        builder.AddComponentParameter(38, nameof(InputText.ValueChanged), EventCallback.Factory.Create<string>(this, (string value) => { _workflowGroup.Name = value; }));
        // Because Value and ValueChanged are wired by hand, ValueExpression must also be supplied;
        // it identifies the Name field so validation state and messages are tied to it.
        builder.AddComponentParameter(39, nameof(InputText.ValueExpression), (Expression<Func<string>>)(() => _workflowGroup.Name));
        builder.CloseComponent();

        builder.OpenComponent<ValidationMessage<string>>(41);
        builder.AddAttribute(42, "class", "pt-2 font-bold text-red-50");
        // The expression has to point at the same field as the input's ValueExpression, otherwise
        // Name errors will not appear here.
        builder.AddComponentParameter(43, nameof(ValidationMessage<string>.For), (Expression<Func<string>>)(() => _workflowGroup.Name));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(45, "h2");
        builder.AddAttribute(46, "class", "mb-2 mt-6");
        builder.AddContent(47, General.Users);
        builder.CloseElement();

        // The user listing is built only after a search has succeeded and filled _allUsers.
        if (_allUsers is not null)
        {
            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "w-full bg-white mt-2 rounded-xl cursor-pointer");
            builder.OpenComponent<Listing<SearchUsersRequest.User>>(50);
            builder.AddComponentParameter(51, "Items", _allUsers);
            builder.AddComponentParameter(52, "TableClass", "eds-table w-[calc(100%+4rem)]");
            builder.AddComponentParameter(53, "SelectableRows", true);
            builder.AddComponentParameter(54, "Sortable", true);
            builder.AddComponentParameter(55, "SelectedItems", _selectedUsers);
            builder.AddComponentParameter(56, "SelectedItemsChanged", EventCallback.Factory.Create<List<SearchUsersRequest.User>>(this, (List<SearchUsersRequest.User> value) => { _selectedUsers = value; }));
            builder.AddComponentParameter(57, "SearchTerm", _searchTerm);
            // A new search term is stored and a fresh search replaces _allUsers. This handler
            // leaves _selectedUsers unchanged.
            builder.AddComponentParameter(58, "SearchTermChanged", EventCallback.Factory.Create<string>(this, async (string value) =>
            {
                _searchTerm = value;
                await SearchUsers();
            }));
            builder.AddComponentParameter(59, "Columns", (RenderFragment)RenderUserColumns);
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Defines the listing's Name and Email columns, both left-aligned and given the fs-exclude
    /// class.
    /// </summary>
    private void RenderUserColumns(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ListingColumn<SearchUsersRequest.User>>(60);
        builder.AddAttribute(61, "class", "fs-exclude");
        builder.AddComponentParameter(62, "Field", (Expression<Func<SearchUsersRequest.User, object>>)(u => u.Name));
        builder.AddComponentParameter(63, "Title", General.Name);
        builder.AddComponentParameter(64, "Alignment", Alignment.Left);
        builder.CloseComponent();

        builder.OpenComponent<ListingColumn<SearchUsersRequest.User>>(66);
        builder.AddAttribute(67, "class", "fs-exclude");
        builder.AddComponentParameter(68, "Field", (Expression<Func<SearchUsersRequest.User, object>>)(u => u.Email));
        builder.AddComponentParameter(69, "Title", General.Email);
        builder.AddComponentParameter(70, "Alignment", Alignment.Left);
        builder.CloseComponent();
    }

    /// <summary>
    /// Content of the confirmation dialog: confirming runs DeleteConfirmed, and cancelling only
    /// closes the dialog.
    /// </summary>
    private void RenderDeleteDialog(RenderTreeBuilder builder)
    {
        builder.OpenElement(102, "div");
        builder.AddAttribute(103, "class", "h-full");

        builder.OpenElement(104, "div");
        builder.AddAttribute(105, "class", "p-6 bg-white rounded-t");
        builder.OpenElement(106, "h2");
        builder.AddContent(107, ManageWorkflowGroupLanguage.ConfirmDeletion);
        builder.CloseElement();
        builder.OpenElement(109, "p");
        builder.AddContent(110, ManageWorkflowGroupLanguage.WorkflowGroupDeletionQuestion);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(112, "div");
        builder.AddAttribute(113, "class", "flex justify-between bg-steel-10 px-6 py-3 rounded-b border-t border-steel-20");

        builder.OpenElement(114, "button");
        builder.AddAttribute(115, "class", "eds-button eds-button--prominent");
        builder.AddAttribute(116, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteConfirmed));
        builder.AddAttribute(117, "type", "button");
        builder.AddAttribute(118, "id", "confirm-delete-button");
        builder.AddAttribute(119, "aria-label", General.Delete);
        builder.AddContent(120, General.Delete);
        builder.CloseElement();

        builder.OpenElement(122, "button");
        builder.AddAttribute(123, "class", "eds-button ml-2");
        builder.AddAttribute(124, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDelete));
        builder.AddAttribute(125, "type", "button");
        builder.AddAttribute(126, "aria-label", General.Cancel);
        builder.AddContent(127, General.Cancel);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Breadcrumbs are set once when the component is created, not again on later parameter passes.
    /// </summary>
    protected override void OnInitialized()
    {
        BreadcrumbsState.SetCurrentPage(Breadcrumbs.ManageWorkflowGroup, Breadcrumbs.Config);
    }

    /// <summary>
    /// This runs on every parameter change, including a switch to another group id on the same
    /// component. The search term is reset so the full user list loads, and SearchUsers must finish
    /// before GetWorkflowGroup because the selection is built from its result.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (ActiveTenant != null)
            await GetPermissions();
        _searchTerm = string.Empty;
        await SearchUsers();
        await GetWorkflowGroup();
    }

    private async Task GetPermissions()
    {
        // Only TenantAdmin and PlatformAdmin may stay on this page. Everyone else is sent to the tenant
        // home page, but the loads that follow still run.
        var permissions = await PermissionsService.GetPermissionsForTenant(ActiveTenant);
        // For example, a TenantAdmin or PlatformAdmin stays on the page, while any other UserType
        // is sent to the tenant home page.
        UserType type = permissions.UserType;
        if (type != UserType.PlatformAdmin && type != UserType.TenantAdmin)
            NavigateToHome();
    }

    private async Task GetWorkflowGroup()
    {
        // Set before the request and cleared at the end, so DisplayOnceLoaded shows its loading
        // state for the whole request.
        _isLoadingWorkflowGroup = true;
        // A missing or empty group id sends the user to the workflow listing.
        if (WorkflowGroupId is null || WorkflowGroupId == Guid.Empty)
        {
            NavigateToListing();
        }

        var request = new GetWorkflowGroupRequest(WorkflowGroupId!.Value);
        var result = await Mediator.Send(request);

        // On success the name goes into the form model, and the assignment flag is kept so
        // DeleteWorkflowGroup can refuse to delete.
        if (result.IsSuccess)
        {
            _workflowGroup.Name = result.Payload.Name;
            _assignedToWorkflow = result.Payload.AssignedToWorkflow;

            // Runs after SearchUsers in OnParametersSetAsync, so _allUsers is already loaded.
            // Members outside the current result set are dropped from the selection; the search
            // term is cleared before each parameter pass so the full set is searched. If the user
            // search failed, _allUsers may still be null here.
            _selectedUsers = _allUsers?
                .Where(u => result.Payload.Users.Contains(u.Id))
                .ToList() ?? new();
        }
        else
        {
            _errorRetrievingWorkflowGroup = true;
        }

        _isLoadingWorkflowGroup = false;
    }

    /// <summary>
    /// Uses the current _searchTerm; an empty term comes from OnParametersSetAsync.
    /// </summary>
    private async Task SearchUsers()
    {
        var userRequest = new SearchUsersRequest(_searchTerm);
        var result = await Mediator.Send(userRequest);
        if (result.IsSuccess)
        {
            _allUsers = result.Payload;
            // Asks for a render so the new user list appears without waiting for the rest of the
            // calling method, such as GetWorkflowGroup, to finish.
            StateHasChanged();
        }
        else
        {
            // Setting this flag makes BuildRenderTree show the error instead of the form.
            _errorRetrievingUsers = true;
        }
    }

    private async Task DeleteConfirmed()
    {
        // The dialog is closed before the request is sent, so it is gone whatever the result.
        _isDeleting = false;
        var request = new DeleteWorkflowGroupRequest(WorkflowGroupId!.Value);
        var response = await Mediator.Send(request);
        if (response.IsSuccess)
        {
            ToastService.RaiseSuccess(ManageWorkflowGroupLanguage.WorkflowGroupDeleteSuccessMessage);
            // Only a successful delete leaves the page; on failure an error toast is shown and the
            // user stays on the form.
            NavigateToListing();
        }
        else
        {
            ToastService.RaiseError(ManageWorkflowGroupLanguage.UnableToDeleteWorkflowGroupMessage);
        }
    }

    /// <summary>
    /// Prepares the model, runs the duplicate-name check, then saves. For example, a name typed as
    /// "  Claims  " is trimmed to "Claims" before the check, so the check and the save use the same
    /// text. TenantId comes from the cascaded tenant, and Users becomes the ids of the selected
    /// rows.
    /// </summary>
    private async Task SaveWorkflowGroup()
    {
        _isSaving = true;
        _workflowGroup.TenantId = ActiveTenant.Id;
        _workflowGroup.Name = _workflowGroup.Name.Trim();
        _workflowGroup.Users = _selectedUsers.Select(u => u.Id);

        var workflowGroupId = WorkflowGroupId!.Value;
        var duplicateCheckRequest = new CheckDuplicateWorkflowGroupNamesOnSaveRequest(_workflowGroup.Name, workflowGroupId);
        var duplicateCheckResponse = await Mediator.Send(duplicateCheckRequest);
        // A failed check shows a validation error toast and stops, with _isSaving cleared so the
        // Save button is enabled again.
        if (duplicateCheckResponse.IsError)
        {
            _isSaving = false;
            ToastService.RaiseError(ManageWorkflowGroupLanguage.WorkflowGroupNameValidationErrorMessage);
            return;
        }

        // A successful check whose payload is true means the name is already in use, so the save
        // is abandoned.
        if (duplicateCheckResponse.IsSuccess && duplicateCheckResponse.Payload)
        {
            _isSaving = false;
            ToastService.RaiseError(ManageWorkflowGroupLanguage.WorkflowGroupNameExistsMessage);
            return;
        }

        var saveWorkflowGroupRequest = new SaveWorkflowGroupRequest(_workflowGroup, workflowGroupId);
        var saveWorkflowGroupResponse = await Mediator.Send(saveWorkflowGroupRequest);
        // Cleared before checking the result so the Save button comes back whether the save
        // succeeded or failed.
        _isSaving = false;
        if (saveWorkflowGroupResponse.IsSuccess)
        {
            ToastService.RaiseSuccess(ManageWorkflowGroupLanguage.WorkflowGroupSavedMessage);
            NavigateToListing();
        }
        else
        {
            ToastService.RaiseError(ManageWorkflowGroupLanguage.UnableToSaveWorkflowGroupMessage);
        }
    }

    private void DeleteWorkflowGroup()
    {
        // A group that is assigned to a workflow only gets a warning toast, and the confirmation
        // dialog is never opened.
        if (_assignedToWorkflow)
        {
            ToastService.RaiseWarning(ManageWorkflowGroupLanguage.WorkflowGroupAssignedToWorkflow);
            return;
        }
        // Setting this flag opens the SaveDialog bound to it in BuildRenderTree.
        _isDeleting = true;
    }

    private void NavigateToListing()
    {
        // Used after a successful save or delete, by Cancel, and when there is no usable group id.
        NavManager.NavigateTo($"/{TenantIdentifier}/workflow");
    }

    private void NavigateToHome()
    {
        // Target for users whose permissions do not allow them on this page.
        NavManager.NavigateTo($"/{TenantIdentifier}");
    }

    private void CancelDelete()
    {
        // Closes the confirmation dialog without sending any request.
        _isDeleting = false;
    }
}
