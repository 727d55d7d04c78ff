/*
 * A hand-built Blazor page where a tenant admin picks one trading partner, sees its collaborators
 * in a selectable grid and saves which of them are lead collaborators. Picking a partner first
 * loads every collaborator and then the lead IDs. Those IDs are matched against the loaded list to
 * preselect grid rows. Each grid selection change replaces _selectedUsers, and that list is what
 * Save sends along with the partner ID through Mediator. Each time parameters are set, the page
 * sends the user home if the tenant differs from the first one seen, or if the user is neither a
 * PlatformAdmin nor a TenantAdmin. The loading and saving flags drive the loading wrapper and the
 * save button.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using ClaimsManagement.Client.Features.Permissions;
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Client.Features.Shared.PartnerPicker;
using ClaimsManagement.Client.Infrastructure.Toast;
using ClaimsManagement.Client.State;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.ManageCollaborators;
using ClaimsManagement.Shared.Features.Permissions;
using Enable.Design.Grids.Grid;
using Enable.Design.Grids.Shared;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using BreadcrumbsLanguages = ClaimsManagement.Languages.General.Breadcrumbs;
using GeneralLanguages = ClaimsManagement.Languages.General.General;
using ManageCollaboratorsLanguages = ClaimsManagement.Languages.Features.ManageCollaborators.ManageCollaborators;

namespace ClaimsManagement.Client.Features.ManageCollaborators;

[Authorize]
[Route("/{TenantIdentifier}/collaborators/")]
public class ManageCollaboratorsPage : ComponentBase
{
    [CascadingParameter]
    TenantSettingMapping ActiveTenant { get; set; } = null!;
    
    [Parameter]
    public string TenantIdentifier { get; set; } = null!;
    
    [Inject] private BreadcrumbsState BreadcrumbsState { get; set; } = null!;
    [Inject] private IPermissionsService PermissionsService { get; set; } = null!;
    [Inject] private NavigationManager NavManager { get; set; } = null!;
    [Inject] private IMediator Mediator { get; set; } = null!;
    [Inject] private EnableToastService ToastService { get; set; } = null!;

    private bool _isLoading;
    private bool _isSaving;
    /// <summary>
    /// Set by either failed load and never cleared here, so after one failure the page shows only
    /// the error heading until the component is created again.
    /// </summary>
    private bool _errorRetrievingUsers;
    /// <summary>
    /// Null until a partner is picked and again after it is cleared; Save does nothing while it is
    /// null.
    /// </summary>
    private Guid? _selectedTradingPartner;
    /// <summary>
    /// Null until the first successful load; the grid is not rendered at all while it is null.
    /// </summary>
    private ICollection<GetCollaboratorsRequest.Collaborator>? _allUsers;
    private List<GetCollaboratorsRequest.Collaborator> _selectedUsers = new();
    /// <summary>
    /// Holds the first ActiveTenant.Id seen, so a later change of tenant can be detected.
    /// </summary>
    private Guid? _cachedTenantKey;
    
    private string SaveMessage => _isSaving ? GeneralLanguages.Saving : GeneralLanguages.Save;
    
    /// <summary>
    /// &amp;&amp; binds tighter than ||, so the button is disabled while saving or when a loaded
    /// list is empty. With nothing loaded yet (null list) it stays enabled, and Save then returns
    /// early if no partner is set.
    /// </summary>
    private bool SaveButtonDisabled => _isSaving || _allUsers != null && _allUsers.Any() == false;

    /// <summary>
    /// Sequence numbers are fixed literals for each position so Blazor's diff can match elements
    /// between renders; the error branch replaces both the partner picker and the grid.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "grow p-8 overflow-y-auto");

        builder.OpenElement(2, "h1");
        builder.AddContent(3, ManageCollaboratorsLanguages.Header);
        builder.CloseElement();

        if (_errorRetrievingUsers)
        {
            builder.OpenElement(4, "h3");
            builder.AddAttribute(5, "class", "error-messages");
            builder.AddContent(6, ManageCollaboratorsLanguages.UnableToRetrieveCollaboratorsMessage);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "eds-stack pb-20");

            builder.OpenElement(9, "h2");
            builder.AddAttribute(10, "class", "mb-2");
            builder.AddContent(11, ManageCollaboratorsLanguages.Collaborators);
            builder.CloseElement();

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "eds-form-group fs-exclude");

            builder.OpenElement(14, "label");
            builder.AddAttribute(15, "class", "block eds-input__label");
            builder.AddAttribute(16, "for", "partner-name");
            builder.AddContent(17, GeneralLanguages.Partner);
            builder.CloseElement();

            builder.OpenComponent<PartnerPicker>(18);
            builder.AddComponentParameter(19, "IsMultiSelect", false);
            builder.AddComponentParameter(20, "IsAdminPage", true);
            // A single partner selection triggers both loads through OnTradingPartnerChange.
            builder.AddComponentParameter(21, "OnSingleTradingPartnersSelected", EventCallback.Factory.Create<Guid>(this, OnTradingPartnerChange));
            builder.AddComponentParameter(22, "OnTradingPartnersCleared", EventCallback.Factory.Create(this, OnTradingPartnerCleared));
            builder.AddComponentParameter(23, "Id", "partner-name");
            builder.AddComponentParameter(24, "Appearance", "square");
            builder.CloseComponent();

            builder.CloseElement();

            builder.OpenComponent<DisplayOnceLoaded>(25);
            builder.AddComponentParameter(26, "LoadingWhile", _isLoading);
            // The grid is passed as child content, and DisplayOnceLoaded receives the current
            // _isLoading value.
            builder.AddAttribute(27, "ChildContent", (RenderFragment)BuildUsersGrid);
            builder.CloseComponent();

            builder.CloseElement();
        }

        builder.CloseElement();

        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "eds-control-region py-4 px-8");

        builder.OpenElement(30, "button");
        builder.AddAttribute(31, "class", "eds-button eds-button--prominent");
        builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveLeadCollaborators));
        builder.AddAttribute(33, "Disabled", SaveButtonDisabled);
        builder.AddAttribute(34, "type", "submit");
        builder.AddAttribute(35, "aria-label", "create-permission-group");
        builder.AddContent(36, SaveMessage);
        builder.CloseElement();

        builder.CloseElement();
    }

    private void BuildUsersGrid(RenderTreeBuilder builder)
    {
        if (_allUsers == null)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "w-full bg-white rounded-xl cursor-pointer");

        builder.OpenComponent<Grid<GetCollaboratorsRequest.Collaborator>>(2);
        builder.AddComponentParameter(3, "Items", _allUsers);
        builder.AddComponentParameter(4, "TableClass", "eds-table w-[calc(100%+4rem)]");
        builder.AddComponentParameter(5, "SelectableRows", true);
        builder.AddComponentParameter(6, "Sortable", true);
        // Selection is two-way: the grid is given _selectedUsers, and the callback below replaces
        // that field with the grid's new list.
        builder.AddComponentParameter(7, "SelectedItems", _selectedUsers);
        builder.AddComponentParameter(8, "SelectedItemsChanged",
            EventCallback.Factory.Create<List<GetCollaboratorsRequest.Collaborator>>(this,
                (List<GetCollaboratorsRequest.Collaborator> value) => { _selectedUsers = value; }));
        builder.AddAttribute(9, "Columns", (RenderFragment)BuildUsersGridColumns);
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void BuildUsersGridColumns(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Column<GetCollaboratorsRequest.Collaborator>>(0);
        builder.AddComponentParameter(1, "class", "fs-exclude");
        builder.AddComponentParameter(2, "Field", (Expression<Func<GetCollaboratorsRequest.Collaborator, object>>)(u => u.Name));
        builder.AddComponentParameter(3, "Title", GeneralLanguages.Name);
        builder.AddComponentParameter(4, "Alignment", default(Alignment));
        builder.CloseComponent();

        builder.OpenComponent<Column<GetCollaboratorsRequest.Collaborator>>(5);
        builder.AddComponentParameter(6, "class", "fs-exclude");
        builder.AddComponentParameter(7, "Field", (Expression<Func<GetCollaboratorsRequest.Collaborator, object>>)(u => u.Email));
        builder.AddComponentParameter(8, "Title", GeneralLanguages.Email);
        builder.AddComponentParameter(9, "Alignment", default(Alignment));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        BreadcrumbsState.SetCurrentPage(BreadcrumbsLanguages.Collaborators, BreadcrumbsLanguages.Config);
    }

    protected override async Task OnParametersSetAsync()
    {
        // ??= stores the tenant ID on the first call, so the comparison is false then. Example:
        // first tenant A gives A != A, which is false; a later tenant B gives A != B, which is
        // true, so the user is sent home. A null ActiveTenant skips both checks.
        if (ActiveTenant is not null && (_cachedTenantKey ??= ActiveTenant.Id) != ActiveTenant.Id)
        {
            NavigateToHome();
            return;
        }
        
        if (ActiveTenant is not null)
        {
            // Permissions are fetched again on every parameter set, not only the first time.
            await NavigateToHomeIfNotAdmin();
        }
    }

    private async Task NavigateToHomeIfNotAdmin()
    {
        var permissions = await PermissionsService.GetPermissionsForTenant(ActiveTenant);
        // Only PlatformAdmin and TenantAdmin may stay; every other user type, including any added
        // later, is sent home.
        if (permissions.UserType is not UserType.PlatformAdmin and not UserType.TenantAdmin)
        {
            NavigateToHome();
        }
    }

    private async Task GetCollaborators()
    {
        _isLoading = true;
        
        // Only called from OnTradingPartnerChange right after the partner is assigned, so the
        // value is present.
        var request = new GetCollaboratorsRequest(_selectedTradingPartner!.Value);
        
        var result = await Mediator.Send(request);

        if (result.IsSuccess)
        {
            // On failure the previously loaded list is kept and only the error flag is set.
            _allUsers = result.Payload;
        }
        else
        {
            _errorRetrievingUsers = true;
        }

        _isLoading = false;
    }
    
    private async Task GetLeadCollaborators()
    {
        _isLoading = true;
        
        var request = new GetLeadCollaboratorsRequest(_selectedTradingPartner!.Value);
        
        var result = await Mediator.Send(request);

        if (result.IsSuccess)
        {
            // Depends on GetCollaborators having run first, because it filters _allUsers. Example:
            // users {1,2,3} with lead IDs {2,5} select only user 2, since 5 has no matching row. A
            // null list gives an empty selection.
            _selectedUsers = _allUsers?.Where(u => result.Payload!.Contains(u.Id)).ToList() ?? new();
        }
        else
        {
            _errorRetrievingUsers = true;
        }

        _isLoading = false;
    }

    private async Task SaveLeadCollaborators()
    {
        if (_selectedTradingPartner is null)
        {
            return;
        }

        _isSaving = true;
        
        // The IDs come from the current grid selection, so rows the user unticked are left out of
        // the saved leads.
        var request = new SaveLeadCollaboratorsRequest(_selectedTradingPartner!.Value, _selectedUsers.Select(u => u.Id));
        
        var result = await Mediator.Send(request);

        if (result.IsSuccess)
        {
            ToastService.RaiseSuccess(ManageCollaboratorsLanguages.CollaboratorsSavedSuccessfully);
        }
        else
        {
            // The server's error payload is shown directly as the toast text.
            ToastService.RaiseError(result.ErrorPayload!);
        }

        _isSaving = false;
    }

    private async Task OnTradingPartnerChange(Guid partnerId)
    {
        _selectedTradingPartner = partnerId;
        
        await GetCollaborators();
        // Must follow GetCollaborators, because it preselects rows from the list that call loads.
        await GetLeadCollaborators();
    }
    
    /// <summary>
    /// Only the partner ID is cleared; the grid and the selection already loaded stay on screen,
    /// but Save returns early until a new partner is picked.
    /// </summary>
    private void OnTradingPartnerCleared() => _selectedTradingPartner = null;

    /// <summary>
    /// Sends the user to the root of the current tenant, built from the route's tenant identifier.
    /// </summary>
    private void NavigateToHome() => NavManager.NavigateTo($"/{TenantIdentifier}");
}
