/*
 * Renders a page for creating a permission group for the current tenant and submits it through
 * MediatR. On the first parameter set that has a tenant, it checks the user's permissions and then
 * loads users, trading partners and categories. Each result is sorted and stored in a field that a
 * listing renders from, and a failed load replaces the page with an error heading. The name and
 * permission type are bound to the PermissionGroup model as they change. The checkboxes and
 * listing selections live in private fields and are copied onto the model only at submit, which
 * goes HandleSubmit, then AddPermissionGroup, then SendCreatePermissionGroupRequest. Feature flags
 * and tenant properties decide whether the category section and the claims/settlements checkboxes
 * appear, and how the applies-to values are set.
 */
using System.Linq.Expressions;
using Blazored.FluentValidation;
using ClaimsManagement.Client.Features.Permissions;
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Client.Infrastructure.FeatureFlags;
using ClaimsManagement.Client.Infrastructure.Toast;
using ClaimsManagement.Client.State;
using ClaimsManagement.Shared.Features.PermissionGroups.CreatePermissionGroup;
using ClaimsManagement.Shared.Features.PermissionGroups.Shared;
using ClaimsManagement.Shared.Features.Permissions;
using ClaimsManagement.Shared.Infrastructure.FeatureFlags;
using Enable.Design.Accordion;
using Enable.Design.Forms;
using Enable.Design.Grids.Listing;
using Enable.Design.Grids.Shared;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using PermissionLanguageStrings = ClaimsManagement.Languages.Features.PermissionGroups.Shared.PermissionGroupsShared;
using CreatePermissionGroupStrings = ClaimsManagement.Languages.Features.PermissionGroups.CreatePermissionGroup.CreatePermissionGroup;
using GeneralStrings = ClaimsManagement.Languages.General.General;
using SharedStrings = ClaimsManagement.Languages.General.Shared;
using BreadcrumbStrings = ClaimsManagement.Languages.General.Breadcrumbs;

namespace ClaimsManagement.Client.Features.PermissionGroups.CreatePermissionGroup;

/// <summary>
/// The route supplies TenantIdentifier, which is used only to build the listing and home URLs; the
/// tenant whose data is loaded comes from the cascading ActiveTenant.
/// </summary>
[Authorize]
[Route("/{TenantIdentifier}/permission-group/create")]
public class CreatePermissionGroup : ComponentBase
{
    /// <summary>
    /// Set once the permission check and the three initial searches have finished. Until then
    /// DisplayOnceLoaded shows its loading state, and the flag also stops OnParametersSetAsync from
    /// loading again on later parameter updates.
    /// </summary>
    private bool _hasPageLoaded;
    /// <summary>
    /// Holds the value string of the selected option, either GeneralStrings.ReadPermission or
    /// WritePermission; OnPermissionChange maps it onto the model's PermissionType.
    /// </summary>
    private string _readOrWritePerm = GeneralStrings.ReadPermission;
    /// <summary>
    /// The applies-to flags are read together by HandleAppliesToAllLogic; a future flag only counts
    /// while its matching all flag is set.
    /// </summary>
    private bool _appliesToFutureTradingPartners;
    private bool _appliesToAllTradingPartners;
    private bool _appliesToFutureCategories;
    private bool _appliesToAllCategories;
    private bool _includeUncategorisedAgreements;

    /// <summary>
    /// Receives the name and permission type as they are edited; AddPermissionGroup fills in the
    /// other fields at submit. Because it is readonly, a failed save keeps the same instance and
    /// the next attempt overwrites its fields.
    /// </summary>
    private readonly PermissionGroup
        _permissionGroup = PermissionGroup.DefaultPermissionGroup;

    [CascadingParameter] private TenantSettingMapping ActiveTenant { get; set; }

    [Inject] IPermissionsService PermissionsService { get; set; }
    [Inject] NavigationManager NavManager { get; set; }
    [Inject] private IMediator Mediator { get; set; }
    [Inject] private IFeatureFlagService FeatureFlagService { get; set; }
    [Inject] private EnableToastService ToastService { get; set; }
    [Inject] private BreadcrumbsState BreadcrumbsState { get; set; }
    
    [Parameter]
    public string TenantIdentifier { get; set; }

    /// <summary>
    /// These lists are replaced as a whole by the listings' SelectedItemsChanged callbacks rather
    /// than added to.
    /// </summary>
    private List<SearchTradingPartnersRequest.TradingPartner> _selectedTradingPartners = [];
    private List<SearchCategoriesRequest.Category> _selectedCategories = [];
    private List<SearchUsersRequest.User> _selectedUsers = [];
    /// <summary>
    /// Search terms are sent to the server with each search, so the _all collections hold only the
    /// matches for the current term, not the tenant's full set.
    /// </summary>
    private string _searchUsersTerm = string.Empty;
    /// <summary>
    /// Set from tenant properties. Both must be true, together with the settlements feature flag,
    /// for the claims and settlements checkboxes to show.
    /// </summary>
    private bool _tenantHasClaimsEnabled;
    private bool _tenantHasSettlementsEnabled;
    private string _searchTradingPartnersTerm = string.Empty;
    private string _searchCategoriesTerm = string.Empty;

    private bool _appliesToClaims;
    private bool _appliesToSettlements;

    private bool _isSaving;
    private string SaveMessage => _isSaving ? GeneralStrings.Saving : GeneralStrings.Save;

    /// <summary>
    /// A null collection means it has not loaded yet and leaves the button enabled; a loaded but
    /// empty collection disables it. For example, a trading partner search that returns no rows for
    /// its term disables Save until the term changes. Categories play no part here.
    /// </summary>
    private bool SaveButtonDisabled =>
        _isSaving || _allUsers is not null && _allUsers.Any() is false ||
        _allTradingPartners is not null && _allTradingPartners.Any() is false;

    /// <summary>
    /// The search methods set these flags and nothing clears them, so one failure keeps the error
    /// heading up until the page is left.
    /// </summary>
    private bool _errorRetrievingUsers;
    private bool _errorRetrievingTradingPartners;
    private bool _errorRetrievingCategories;
    /// <summary>
    /// Holds the first tenant id seen; a later, different id sends the user back to the listing.
    /// </summary>
    private Guid? _cachedTenantKey;
    private ICollection<SearchUsersRequest.User> _allUsers;
    private ICollection<SearchTradingPartnersRequest.TradingPartner> _allTradingPartners;
    private ICollection<SearchCategoriesRequest.Category> _allCategories;
    /// <summary>
    /// Result of the CategoryPermissions feature flag; when false, the whole category accordion is
    /// hidden.
    /// </summary>
    private bool _categoryPermissions;
    /// <summary>
    /// Result of the EnableSettlements feature flag, checked together with the tenant's own claims
    /// and settlements settings.
    /// </summary>
    private bool _settlementsEnabled;

    /// <summary>
    /// Builds the page directly with RenderTreeBuilder. Sequence numbers must stay constant per
    /// call site so the renderer can match frames between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "grow p-8 overflow-y-auto");

        builder.OpenElement(2, "h1");
        builder.AddContent(3, CreatePermissionGroupStrings.Header);
        builder.CloseElement();

        // Only the first failure is shown, in the order users, trading partners, categories, and
        // the form is not rendered at all while any error flag is set.
        if (_errorRetrievingUsers)
        {
            RenderErrorMessage(builder, 4, SharedStrings.UnableToRetrieveUsersMessage);
        }
        else if (_errorRetrievingTradingPartners)
        {
            RenderErrorMessage(builder, 5, SharedStrings.UnableToRetrieveTradingPartnersMessage);
        }
        else if (_errorRetrievingCategories)
        {
            RenderErrorMessage(builder, 6, SharedStrings.UnableToRetrieveCategoriesMessage);
        }
        else
        {
            // Wraps the form and accordions so they are rendered only after the initial loads
            // finish.
            builder.OpenComponent<DisplayOnceLoaded>(7);
            builder.AddComponentParameter(8, "LoadingWhile", !_hasPageLoaded);
            builder.AddComponentParameter(9, "ChildContent", (RenderFragment)RenderPageContent);
            builder.CloseComponent();
        }

        builder.CloseElement();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "eds-control-region py-4 px-8");

        // The Save button sits outside the EditForm. The form attribute ties it to the form
        // through the id addPermissionGroupForm, so clicking it submits that form and triggers
        // HandleSubmit.
        builder.OpenElement(12, "button");
        builder.AddAttribute(13, "class", "eds-button eds-button--prominent");
        builder.AddAttribute(14, "form", "addPermissionGroupForm");
        builder.AddAttribute(15, "Disabled", SaveButtonDisabled);
        builder.AddAttribute(16, "type", "submit");
        builder.AddAttribute(17, "aria-label", SaveMessage);
        builder.AddContent(18, SaveMessage);
        builder.CloseElement();

        // Cancel has no form attribute linking it to the form; its click handler navigates to the
        // listing without saving.
        builder.OpenElement(19, "button");
        builder.AddAttribute(20, "class", "eds-button");
        builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToListing));
        builder.AddAttribute(22, "type", "submit");
        builder.AddAttribute(23, "aria-label", GeneralStrings.Cancel);
        builder.AddContent(24, GeneralStrings.Cancel);
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Wraps the heading in a region so its inner sequence numbers start at zero, while the
    /// caller's sequence keeps each error branch distinct.
    /// </summary>
    private static void RenderErrorMessage(RenderTreeBuilder builder, int sequence, string message)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "h3");
        builder.AddAttribute(1, "class", "error-message");
        builder.AddContent(2, message);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The EditForm holds only the name, the permission and the applies-to checkboxes. The user,
    /// trading partner and category accordions come after it, outside the form, and their state is
    /// read from fields at submit.
    /// </summary>
    private void RenderPageContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<EditForm>(0);
        builder.AddComponentParameter(1, "id", "addPermissionGroupForm");
        builder.AddComponentParameter(2, "class", "eds-stack eds-spacing--4");
        builder.AddComponentParameter(3, "Model", _permissionGroup);
        builder.AddComponentParameter(4, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, HandleSubmit));
        // The EditContext argument is ignored, so the child content is the same fragment on every
        // render.
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment<EditContext>)(_ => RenderDetailsForm));
        builder.CloseComponent();

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "eds-stack pb-20");

        RenderAccordion(builder, 8, RenderHeading(GeneralStrings.Users), RenderUsers);
        RenderAccordion(builder, 9, RenderHeading(GeneralStrings.TradingPartners), RenderTradingPartners);

        // Categories are searched on load whether or not this flag is set, so a failed category
        // search still shows the error heading.
        if (_categoryPermissions)
        {
            RenderAccordion(builder, 10, RenderHeading(GeneralStrings.Categories, "category-section"), RenderCategories);
        }

        builder.CloseElement();
    }

    private void RenderDetailsForm(RenderTreeBuilder builder)
    {
        // The form uses OnSubmit rather than OnValidSubmit, so this validator does not block
        // submission; HandleSubmit runs its own checks.
        builder.OpenComponent<FluentValidationValidator>(0);
        builder.CloseComponent();

        builder.OpenElement(1, "fieldset");
        builder.AddAttribute(2, "class", "eds-fieldset pl-0");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "eds-grid-form eds-grid--size-65");
        builder.OpenElement(5, "div");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "eds-form-group");
        builder.OpenElement(8, "label");
        builder.AddAttribute(9, "class", "block eds-input__label");
        builder.AddAttribute(10, "for", "name");
        builder.AddContent(11, GeneralStrings.Name);
        builder.CloseElement();
        builder.OpenComponent<InputText>(12);
        builder.AddComponentParameter(13, "class", "eds-input fs-exclude");
        builder.AddComponentParameter(14, "id", "name");
        builder.AddComponentParameter(15, "DisplayName", GeneralStrings.Name);
        // Value, ValueChanged and ValueExpression together are what @bind-Value expands to;
        // ValueExpression lets the EditContext identify the Name field.
        builder.AddComponentParameter(16, "Value", _permissionGroup.Name);
        builder.AddComponentParameter(17, "ValueChanged",
            EventCallback.Factory.Create<string>(this, value => _permissionGroup.Name = value));
        builder.AddComponentParameter(18, "ValueExpression", (Expression<Func<string>>)(() => _permissionGroup.Name));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "eds-form-group");
        builder.OpenComponent<Select<string>>(21);
        builder.AddComponentParameter(22, "Label", GeneralStrings.Permission);
        builder.AddComponentParameter(23, "class", "eds-input");
        builder.AddComponentParameter(24, "Value", _readOrWritePerm);
        // Updating the string is not enough on its own: OnPermissionChange must also run so the
        // model's PermissionType follows the dropdown.
        builder.AddComponentParameter(25, "ValueChanged", EventCallback.Factory.Create<string>(this, value =>
        {
            _readOrWritePerm = value;
            OnPermissionChange();
        }));
        builder.AddComponentParameter(26, "ValueExpression", (Expression<Func<string>>)(() => _readOrWritePerm));
        builder.AddComponentParameter(27, "ChildContent", (RenderFragment)RenderPermissionOptions);
        builder.CloseComponent();
        builder.CloseElement();

        // Same three-part condition as in PermissionGroupIsValid and AddPermissionGroup. When it
        // is false the checkboxes are hidden and AddPermissionGroup picks the applies-to values
        // itself.
        if (_settlementsEnabled && _tenantHasClaimsEnabled && _tenantHasSettlementsEnabled)
        {
            RenderCheckbox(builder, 28, GeneralStrings.AppliesToClaims, _appliesToClaims,
                value => _appliesToClaims = value, () => _appliesToClaims, divId: "claims-checkbox");
            RenderCheckbox(builder, 29, GeneralStrings.AppliesToSettlements, _appliesToSettlements,
                value => _appliesToSettlements = value, () => _appliesToSettlements, divId: "settlements-checkbox");
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The option values are the permission strings that OnPermissionChange compares against; the
    /// visible labels come from separate strings.
    /// </summary>
    private static void RenderPermissionOptions(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "option");
        builder.AddAttribute(1, "value", GeneralStrings.ReadPermission);
        builder.AddContent(2, GeneralStrings.Read);
        builder.CloseElement();

        builder.OpenElement(3, "option");
        builder.AddAttribute(4, "value", GeneralStrings.WritePermission);
        builder.AddContent(5, GeneralStrings.ReadAndWrite);
        builder.CloseElement();
    }

    private void RenderUsers(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "w-full bg-white rounded-xl cursor-pointer");

        // The listing is held back until the first user search succeeds.
        if (_allUsers is not null)
        {
            // A new search term is stored and then re-queried on the server, rather than filtered
            // locally; _selectedUsers is not cleared here.
            RenderListing(builder, 2, _allUsers, _selectedUsers, selected => _selectedUsers = selected,
                _searchUsersTerm, async term =>
                {
                    _searchUsersTerm = term;
                    await SearchUsers();
                }, RenderUserColumns);
        }

        builder.CloseElement();
    }

    private static void RenderUserColumns(RenderTreeBuilder builder)
    {
        // default(Alignment) is a real value, so RenderColumn sets Alignment on these columns. The
        // trading partner and category columns pass none.
        RenderColumn<SearchUsersRequest.User>(builder, 0, u => u.Name, GeneralStrings.Name, default(Alignment));
        RenderColumn<SearchUsersRequest.User>(builder, 1, u => u.Email, GeneralStrings.Email, default(Alignment));
    }

    private void RenderTradingPartners(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "fieldset");
        builder.AddAttribute(1, "class", "eds-fieldset pl-0");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "eds-grid-form eds-grid--size-65");
        builder.OpenElement(4, "div");

        // Only this checkbox gets an explicit Id.
        RenderCheckbox(builder, 5, SharedStrings.AppliesAllTradingPartners, _appliesToAllTradingPartners,
            value => _appliesToAllTradingPartners = value, () => _appliesToAllTradingPartners,
            checkboxId: "trading-partner-select-all");

        // The future option appears only once all is ticked. Unticking all leaves
        // _appliesToFutureTradingPartners unchanged, but HandleAppliesToAllLogic then ignores it.
        if (_appliesToAllTradingPartners)
        {
            RenderCheckbox(builder, 6, SharedStrings.IncludesFutureTradingPartners, _appliesToFutureTradingPartners,
                value => _appliesToFutureTradingPartners = value, () => _appliesToFutureTradingPartners);
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // With all ticked, the listing is hidden because individual selection no longer applies.
        if (_appliesToAllTradingPartners is false && _allTradingPartners is not null)
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "w-full bg-white rounded-xl");
            RenderListing(builder, 9, _allTradingPartners, _selectedTradingPartners,
                selected => _selectedTradingPartners = selected,
                _searchTradingPartnersTerm, async term =>
                {
                    _searchTradingPartnersTerm = term;
                    await SearchTradingPartners();
                }, columns => RenderColumn<SearchTradingPartnersRequest.TradingPartner>(columns, 0, tp => tp.Name, GeneralStrings.Name));
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Mirrors RenderTradingPartners and adds an independent checkbox for uncategorised agreements,
    /// which AddPermissionGroup copies to the model unchanged.
    /// </summary>
    private void RenderCategories(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "fieldset");
        builder.AddAttribute(1, "class", "eds-fieldset pl-0");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "eds-grid-form eds-grid--size-65");
        builder.OpenElement(4, "div");

        RenderCheckbox(builder, 5, SharedStrings.IncludeUncategorisedAgreements, _includeUncategorisedAgreements,
            value => _includeUncategorisedAgreements = value, () => _includeUncategorisedAgreements);
        RenderCheckbox(builder, 6, SharedStrings.AppliesAllCategories, _appliesToAllCategories,
            value => _appliesToAllCategories = value, () => _appliesToAllCategories);

        if (_appliesToAllCategories)
        {
            RenderCheckbox(builder, 7, SharedStrings.IncludesFutureCategories, _appliesToFutureCategories,
                value => _appliesToFutureCategories = value, () => _appliesToFutureCategories);
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        if (_appliesToAllCategories is false && _allCategories is not null)
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "w-full bg-white rounded-xl");
            RenderListing(builder, 10, _allCategories, _selectedCategories,
                selected => _selectedCategories = selected,
                _searchCategoriesTerm, async term =>
                {
                    _searchCategoriesTerm = term;
                    await SearchCategories();
                }, columns => RenderColumn<SearchCategoriesRequest.Category>(columns, 0, c => c.Name, GeneralStrings.Name));
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Returns a fragment instead of rendering, so the heading can be passed as an accordion's
    /// HeaderContent; only the category heading gets an id.
    /// </summary>
    private static RenderFragment RenderHeading(string text, string id = null) => builder =>
    {
        builder.OpenElement(0, "h2");
        builder.AddAttribute(1, "id", id);
        builder.AddContent(2, text);
        builder.CloseElement();
    };

    /// <summary>
    /// Accordions always start open, and the region keeps the component's sequence numbers separate
    /// from the caller's.
    /// </summary>
    private static void RenderAccordion(RenderTreeBuilder builder, int sequence, RenderFragment headerContent,
        RenderFragment childContent)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<Accordion>(0);
        builder.AddComponentParameter(1, "Open", true);
        builder.AddComponentParameter(2, "HeadingSize", default(Accordion.AccordionHeadingSize));
        builder.AddComponentParameter(3, "HeaderContent", headerContent);
        builder.AddComponentParameter(4, "ChildContent", childContent);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// ValueExpression lets the Checkbox take part in field tracking; setValue writes the page
    /// field, and because the EventCallback targets this component, the page re-renders afterwards.
    /// </summary>
    private void RenderCheckbox(RenderTreeBuilder builder, int sequence, string label, bool value,
        Action<bool> setValue, Expression<Func<bool>> valueExpression, string divId = null, string checkboxId = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", divId);
        builder.AddAttribute(2, "class", "eds-form-group eds-checkbox-form-group");
        builder.OpenComponent<Checkbox>(3);
        builder.AddComponentParameter(4, "Label", label);

        // Id is added only when one is given; otherwise the Checkbox keeps its own default.
        if (checkboxId is not null)
        {
            builder.AddComponentParameter(5, "Id", checkboxId);
        }

        builder.AddComponentParameter(6, "Value", value);
        builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<bool>(this, setValue));
        builder.AddComponentParameter(8, "ValueExpression", valueExpression);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Generic wrapper for a selectable, sortable Listing. The selection and the search term are
    /// two-way bound through callbacks into this component.
    /// </summary>
    private void RenderListing<TItem>(RenderTreeBuilder builder, int sequence, ICollection<TItem> items,
        List<TItem> selectedItems, Action<List<TItem>> setSelectedItems, string searchTerm,
        Func<string, Task> setSearchTerm, RenderFragment columns) where TItem : class
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<Listing<TItem>>(0);
        builder.AddComponentParameter(1, "Items", items);
        builder.AddComponentParameter(2, "TableClass", "eds-table w-[calc(100%+4rem)]");
        builder.AddComponentParameter(3, "SelectableRows", true);
        builder.AddComponentParameter(4, "Sortable", true);
        builder.AddComponentParameter(5, "SelectedItems", selectedItems);
        builder.AddComponentParameter(6, "SelectedItemsChanged", EventCallback.Factory.Create<List<TItem>>(this, setSelectedItems));
        builder.AddComponentParameter(7, "SearchTerm", searchTerm);
        builder.AddComponentParameter(8, "SearchTermChanged", EventCallback.Factory.Create<string>(this, setSearchTerm));
        builder.AddComponentParameter(9, "Columns", columns);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Field selects the property each row shows; Alignment is passed only when a value is given.
    /// </summary>
    private static void RenderColumn<TItem>(RenderTreeBuilder builder, int sequence,
        Expression<Func<TItem, object>> field, string title, Alignment? alignment = null) where TItem : class
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<ListingColumn<TItem>>(0);
        builder.AddComponentParameter(1, "class", "fs-exclude");
        builder.AddComponentParameter(2, "Field", field);
        builder.AddComponentParameter(3, "Title", title);

        if (alignment.HasValue)
        {
            builder.AddComponentParameter(4, "Alignment", alignment.Value);
        }

        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Runs once, before OnParametersSetAsync, and fetches the two feature flags concurrently.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        BreadcrumbsState.SetCurrentPage(
            BreadcrumbStrings.CreatePermissionGroup,
            BreadcrumbStrings.Config);

        // Not awaited, so the tenant flags are filled in whenever the request completes. If it
        // fails they stay false, which hides the claims and settlements checkboxes and sends
        // AddPermissionGroup down the claims-only branch.
        CheckIfTenantHasClaimsOrSettlementsEnabled();

        var categoryPermissionsTask = FeatureFlagService.IsEnabled(FeatureFlagNames.CategoryPermissions);
        var settlementsEnabledTask = FeatureFlagService.IsEnabled(FeatureFlagNames.EnableSettlements);

        await Task.WhenAll(categoryPermissionsTask, settlementsEnabledTask);

        _categoryPermissions = categoryPermissionsTask.Result;
        _settlementsEnabled = settlementsEnabledTask.Result;
    }

    protected override async Task OnParametersSetAsync()
    {
        // Nothing loads until the cascading tenant is available.
        if (ActiveTenant is not null)
        {
            _cachedTenantKey ??= ActiveTenant.Id;

            // If the tenant changes while the page is open, the loaded data and selections belong
            // to the old tenant, so the page goes back to the listing instead of reloading.
            if (_cachedTenantKey != ActiveTenant.Id)
            {
                NavigateToListing();
                return;
            }

            // The permission check runs first, then the three searches run concurrently with empty
            // terms.
            if (_hasPageLoaded is false)
            {
                await GetPermissions();
                await Task.WhenAll(SearchUsers(), SearchTradingPartners(), SearchCategories());
                _hasPageLoaded = true;
            }
        }
    }

    /// <summary>
    /// Users who are neither tenant admins nor platform admins are sent to the tenant home page.
    /// </summary>
    private async Task GetPermissions()
    {
        var permissions = await PermissionsService.GetPermissionsForTenant(ActiveTenant);

        if (permissions.UserType is not (UserType.TenantAdmin or UserType.PlatformAdmin))
        {
            NavigateToHome();
        }
    }

    private async Task SearchUsers()
    {
        // Uses the current term; on the initial load that term is empty.
        var searchRequest = new SearchUsersRequest(_searchUsersTerm);

        var searchResult = await Mediator.Send(searchRequest);

        if (searchResult.IsSuccess)
        {
            // Results are sorted by name before being stored. StateHasChanged re-renders the page,
            // since the search may finish after the event that started it.
            _allUsers = searchResult.Payload
                .OrderBy(u => u.Name)
                .ToList();
            StateHasChanged();
        }
        else
        {
            // Sets the failure flag, which replaces the page with an error heading on the next
            // render; the previous list is kept.
            _errorRetrievingUsers = true;
        }
    }

    private async Task SearchTradingPartners()
    {
        var searchRequest = new SearchTradingPartnersRequest(_searchTradingPartnersTerm);

        var searchResult = await Mediator.Send(searchRequest);

        if (searchResult.IsSuccess)
        {
            _allTradingPartners = searchResult.Payload
                .OrderBy(u => u.Name)
                .ToList();
            StateHasChanged();
        }
        else
        {
            _errorRetrievingTradingPartners = true;
        }
    }

    private async Task SearchCategories()
    {
        var searchRequest = new SearchCategoriesRequest(_searchCategoriesTerm);

        var searchResult = await Mediator.Send(searchRequest);

        if (searchResult.IsSuccess)
        {
            _allCategories = searchResult.Payload
                .OrderBy(u => u.Name)
                .ToList();
            StateHasChanged();
        }
        else
        {
            _errorRetrievingCategories = true;
        }
    }

    /// <summary>
    /// Any value other than WritePermission maps to Read.
    /// </summary>
    private void OnPermissionChange()
    {
        _permissionGroup.PermissionType = _readOrWritePerm == GeneralStrings.WritePermission ? PermissionType.Write : PermissionType.Read;
    }

    /// <summary>
    /// Called only after HandleSubmit's checks pass. _isSaving stays true, keeping Save disabled,
    /// until the create request ends or an early return clears it.
    /// </summary>
    private async Task AddPermissionGroup()
    {
        _isSaving = true;
        // Trimmed before the duplicate check, so surrounding spaces do not make a name look
        // distinct.
        _permissionGroup.Name = _permissionGroup.Name.Trim();
        
        if (await CheckIfPermissionGroupNameIsAlreadyInUse())
        {
            _isSaving = false;
            return;
        }

        // While a search term is active, _allTradingPartners holds only the matches, yet
        // all-without-future sends that list as ids. For example, the term "north" shows 3 of 40
        // partners, so the term is cleared and the list reloaded, and all 40 ids are sent.
        if (_appliesToAllTradingPartners && _appliesToFutureTradingPartners == false &&
            string.IsNullOrEmpty(_searchTradingPartnersTerm) == false)
        {
            _searchTradingPartnersTerm = string.Empty;
            await SearchTradingPartners();

            // If the reload fails, the save stops and the error heading replaces the page.
            if (_errorRetrievingTradingPartners)
            {
                _isSaving = false;
                return;
            }
        }

        HandleAppliesToAllLogic();

        // Users always come from the selection; there is no select-all option for users.
        _permissionGroup.Users = _selectedUsers.Select(u => u.Id);

        // For example, with the settlements flag on and a tenant that has settlements but not
        // claims, the group becomes settlements-only. With the settlements flag off, it is always
        // claims-only, whatever the tenant has.
        if (_settlementsEnabled && _tenantHasSettlementsEnabled && _tenantHasClaimsEnabled)
        {
            _permissionGroup.AppliesToClaims = _appliesToClaims;
            _permissionGroup.AppliesToSettlements = _appliesToSettlements;
        }
        else if (_settlementsEnabled && _tenantHasSettlementsEnabled && _tenantHasClaimsEnabled is false)
        {
            _permissionGroup.AppliesToSettlements = true;
            _permissionGroup.AppliesToClaims = false;
        }
        else
        {
            _permissionGroup.AppliesToClaims = true;
            _permissionGroup.AppliesToSettlements = false;
        }

        // Copied as is, whatever the category flags say.
        _permissionGroup.IncludeUncategorisedAgreements = _includeUncategorisedAgreements;

        await SendCreatePermissionGroupRequest();
    }
    
    /// <summary>
    /// EditForm OnSubmit handler. PermissionGroupIsValid raises its own toast on failure, so this
    /// method only stops.
    /// </summary>
    private async Task HandleSubmit()
    {
        if (PermissionGroupIsValid() is false)
        {
            _isSaving = false;
            return;
        }

        await AddPermissionGroup();
    }
    
    /// <summary>
    /// Copies the tenant's claims and settlements settings into the page fields; if the request
    /// fails, both stay false.
    /// </summary>
    private async void CheckIfTenantHasClaimsOrSettlementsEnabled()
    {
        var properties = await Mediator.Send(new RetrieveTenantPropertiesRequest());
        
        if (properties.IsSuccess is false)
        {
            return;
        }
        _tenantHasClaimsEnabled = properties.Payload.ClaimsEnabled;
        _tenantHasSettlementsEnabled = properties.Payload.SettlementsEnabled;
    }

    /// <summary>
    /// "All" plus "future" sets only the access-to-all flag and sends no ids. "All" without
    /// "future" sends a snapshot of the list as last loaded; for trading partners, AddPermissionGroup
    /// loads it again without a search term first. Otherwise only the selected items are sent. Categories are sent by name, trading
    /// partners by id.
    /// </summary>
    private void HandleAppliesToAllLogic()
    {
        // Cleared first so a flag set by an earlier failed attempt does not carry over on the
        // reused model.
        _permissionGroup.HasAccessToAllTradingPartners = false;
        _permissionGroup.HasAccessToAllCategories = false;

        if (_appliesToAllTradingPartners)
        {
            if (_appliesToFutureTradingPartners)
            {
                _permissionGroup.HasAccessToAllTradingPartners = true;
            }
            else if (_appliesToFutureTradingPartners is false)
            {
                _permissionGroup.TradingPartners = _allTradingPartners.Select(tp => tp.Id);
            }
        }
        else
        {
            _permissionGroup.TradingPartners = _selectedTradingPartners.Select(tp => tp.Id);
        }

        if (_appliesToAllCategories)
        {
            if (_appliesToFutureCategories)
            {
                _permissionGroup.HasAccessToAllCategories = true;
            }
            else if (_appliesToFutureCategories is false)
            {
                _permissionGroup.Categories = _allCategories.Select(c => c.Name);
            }
        }
        else
        {
            _permissionGroup.Categories = _selectedCategories.Select(c => c.Name);
        }
    }

    /// <summary>
    /// The checks run in order and only the first failure is toasted. An empty category selection
    /// passes.
    /// </summary>
    private bool PermissionGroupIsValid()
    {
        if (string.IsNullOrWhiteSpace(_permissionGroup.Name))
        {
            ToastService.RaiseWarning(SharedStrings.EmptyPermissionGroupName);
            return false;
        }

        if (_permissionGroup.Name.Length > 100)
        {
            ToastService.RaiseWarning(PermissionLanguageStrings.NameCannotBeLongerThan100Characters);
            return false;
        }

        // At least one of claims or settlements is required, but only when those checkboxes are
        // shown.
        if (_settlementsEnabled && _tenantHasClaimsEnabled && _tenantHasSettlementsEnabled && !_appliesToClaims &&
            !_appliesToSettlements)
        {
            ToastService.RaiseWarning(SharedStrings.UnableToSavePermissionGroupWithoutCheckboxWarning);
            return false;
        }

        // At least one trading partner must be picked unless all is ticked.
        if (_appliesToAllTradingPartners is false && !_selectedTradingPartners.Any())
        {
            ToastService.RaiseWarning(PermissionLanguageStrings.TradingPartnerMustBeSelected);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns true, which blocks the save, both when the name already exists and when the check
    /// itself fails; each case raises its own error toast.
    /// </summary>
    private async Task<bool> CheckIfPermissionGroupNameIsAlreadyInUse()
    {
        var result = await Mediator.Send(new CheckDuplicatePermissionGroupNamesOnCreateRequest(_permissionGroup));

        if (result.IsError)
        {
            ToastService.RaiseError(
                PermissionLanguageStrings.PermissionGroupNameValidationErrorMessage);
            return true;
        }

        if (result.IsSuccess && result.Payload)
        {
            ToastService.RaiseError(PermissionLanguageStrings.PermissionGroupNameExistsMessage);
            return true;
        }

        return false;
    }

    private async Task SendCreatePermissionGroupRequest()
    {
        var result = await Mediator.Send(new CreatePermissionGroupRequest(_permissionGroup));

        // Reset whatever the outcome, so Save is enabled again after a failed create and the user
        // stays on the page with the inputs intact.
        _isSaving = false;

        if (result.IsSuccess)
        {
            ToastService.RaiseSuccess(PermissionLanguageStrings.PermissionGroupSavedMessage);
            // On success the user goes back to the permission group listing.
            NavigateToListing();
        }
        else
        {
            ToastService.RaiseError(PermissionLanguageStrings.UnableToSavePermissionGroupMessage);
        }
    }

    private void NavigateToListing()
    {
        // Neither forces a full page load nor replaces the current history entry.
        NavManager.NavigateTo($"/{TenantIdentifier}/permission-groups", false, false);
    }

    private void NavigateToHome()
    {
        NavManager.NavigateTo($"/{TenantIdentifier}", false, false);
    }
}
