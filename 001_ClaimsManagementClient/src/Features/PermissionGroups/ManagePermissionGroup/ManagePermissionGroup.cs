/*
 * Renders and drives a routed Blazor page for editing one existing permission group within a
 * tenant. The page is built by hand with RenderTreeBuilder, and regions give each helper its own
 * sequence numbers. OnParametersSetAsync loads everything once: it checks the caller's user type,
 * runs the user, trading partner and category searches in parallel, then fetches the group and
 * marks the matching rows as selected. The form, checkboxes and listings all write into private
 * fields. On submit those fields are validated, checked for a duplicate name and copied into the
 * _permissionGroup model before it is sent through MediatR. Delete goes through a confirmation
 * dialog controlled by _isDeleting.
 */
using System.Linq.Expressions;
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Client.Infrastructure.FeatureFlags;
using ClaimsManagement.Client.Infrastructure.Toast;
using ClaimsManagement.Client.State;
using ClaimsManagement.Shared.Features.PermissionGroups.ManagePermissionGroup;
using ClaimsManagement.Shared.Features.PermissionGroups.Shared;
using ClaimsManagement.Shared.Features.Permissions;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Blazored.FluentValidation;
using ClaimsManagement.Shared.Infrastructure.FeatureFlags;
using ClaimsManagement.Languages.Features.PermissionGroups.Shared;
using Microsoft.AspNetCore.Components.Web;
using ClaimsManagement.Client.Features.Permissions;
using Enable.Design.Accordion;
using Enable.Design.Forms;
using Enable.Design.Grids.Listing;
using Enable.Design.Grids.Shared;
using Enable.Design.Modal;
using General = ClaimsManagement.Languages.General;
using ManagePermissionGroupText = ClaimsManagement.Languages.Features.PermissionGroups.ManagePermissionGroup.ManagePermissionGroup;
using TenantSettingMapping = ClaimsManagement.Client.Features.Shared.TenantSettingMapping;

namespace ClaimsManagement.Client.Features.PermissionGroups.ManagePermissionGroup
{
    /// <summary>
    /// Bound to a URL carrying the tenant identifier and a Guid group id; the route constraint
    /// means a non-Guid segment does not match this page.
    /// </summary>
    [Authorize]
    [Route("/{TenantIdentifier}/permission-group/{PermissionGroupId:guid}")]
    public class ManagePermissionGroup : ComponentBase
    {
        /// <summary>
        /// Supplied by an ancestor component. While it is null, OnParametersSetAsync loads nothing
        /// and the page stays in its loading state.
        /// </summary>
        [CascadingParameter]
        private TenantSettingMapping? ActiveTenant { get; set; }

        [Inject]
        private IFeatureFlagService FeatureFlagService { get; set; } = default!;

        [Inject]
        private BreadcrumbsState BreadcrumbsState { get; set; } = default!;

        [Inject]
        private IPermissionsService PermissionsService { get; set; } = default!;

        [Inject]
        private NavigationManager NavManager { get; set; } = default!;

        [Inject]
        private IMediator Mediator { get; set; } = default!;

        [Inject]
        private EnableToastService ToastService { get; set; } = default!;

        /// <summary>
        /// Nullable even though the route requires a Guid. OnParametersSetAsync redirects to the
        /// listing when it is null, which is why later code uses the null-forgiving operator on it.
        /// </summary>
        [Parameter]
        public Guid? PermissionGroupId { get; set; }

        [Parameter]
        public string TenantIdentifier { get; set; } = default!;

        /// <summary>
        /// Set once, after the initial data load finishes (even when that load failed). It stops
        /// later parameter updates from loading again and drives the DisplayOnceLoaded spinner.
        /// </summary>
        private bool _hasPageLoaded;
        private string _searchUsersTerm = string.Empty;
        private string _searchTradingPartnersTerm = string.Empty;
        private string _searchCategoriesTerm = string.Empty;
        /// <summary>
        /// Holds the option value of the Read/ReadAndWrite select. OnPermissionChange maps it onto
        /// _permissionGroup.PermissionType, and GetPermissionGroup sets it when the loaded group is
        /// Write.
        /// </summary>
        private string _readOrWritePerm = General.General.ReadPermission;
        /// <summary>
        /// For trading partners and categories, "all" means every item currently listed. "future"
        /// additionally sets the HasAccessToAll flag on save, so items added later are covered too.
        /// </summary>
        private bool _appliesToFutureTradingPartners;
        private bool _appliesToAllTradingPartners;
        private bool _appliesToFutureCategories;
        private bool _appliesToAllCategories;
        private bool _includeUncategorisedAgreements;
        /// <summary>
        /// Tenant-level switches that CheckIfTenantHasClaimsOrSettlementsEnabled fills in. They
        /// stay false if that request fails or has not returned yet.
        /// </summary>
        private bool _tenantHasClaimsEnabled;
        private bool _tenantHasSettlementsEnabled;
        private bool _appliesToClaims;
        private bool _appliesToSettlements;
        private bool _isSaving;
        /// <summary>
        /// These error flags are only ever set to true in this class. Once one is set,
        /// BuildRenderTree shows its message in place of the form for the rest of the component's
        /// life.
        /// </summary>
        private bool _errorRetrievingUsers;
        private bool _errorRetrievingTradingPartners;
        private bool _errorRetrievingCategories;
        private bool _errorRetrievingPermissionGroup;
        private bool _isDeleting;

        /// <summary>
        /// Tenant id seen on the first parameter pass. A later pass with a different
        /// ActiveTenant.Id sends the user back to the listing rather than showing this group under
        /// another tenant.
        /// </summary>
        private Guid? _cachedTenantKey;
        /// <summary>
        /// The _all* collections are the latest search results, reordered with selected items
        /// first. They stay null until their first search succeeds, and null hides the matching
        /// listing. The _selected* lists hold the rows ticked in each listing.
        /// </summary>
        private ICollection<SearchUsersRequest.User>? _allUsers;
        private List<SearchUsersRequest.User> _selectedUsers = new List<SearchUsersRequest.User>();
        private ICollection<SearchTradingPartnersRequest.TradingPartner>? _allTradingPartners;
        private List<SearchTradingPartnersRequest.TradingPartner> _selectedTradingPartners = new List<SearchTradingPartnersRequest.TradingPartner>();
        private ICollection<SearchCategoriesRequest.Category>? _allCategories;
        private List<SearchCategoriesRequest.Category> _selectedCategories = new List<SearchCategoriesRequest.Category>();
        /// <summary>
        /// The EditForm model. Its reference never changes; only its properties are overwritten on
        /// load and again just before saving.
        /// </summary>
        private readonly PermissionGroup _permissionGroup = PermissionGroup.DefaultPermissionGroup;
        /// <summary>
        /// Feature-flag values read in OnInitializedAsync. _categoryPermissions shows or hides the
        /// categories accordion, and _settlementsEnabled gates the claims/settlements choice.
        /// </summary>
        private bool _categoryPermissions;
        private bool _settlementsEnabled;

        private string SaveMessage => _isSaving ? General.General.Saving : General.General.Save;
        
        /// <summary>
        /// &amp;&amp; binds tighter than ||, so the button is disabled while saving, or when a list
        /// has loaded but came back empty. Example: _allUsers null and _allTradingPartners with 3
        /// items gives false, so the button is enabled.
        /// </summary>
        private bool SaveButtonDisabled => _isSaving || _allUsers != null && _allUsers.Any() == false || _allTradingPartners != null &&
                                                       _allTradingPartners.Any() == false;

        /// <summary>
        /// Only one error message is shown, picked in the order group, users, trading partners,
        /// categories. The save/cancel/delete controls and the delete dialog are rendered after the
        /// main div whatever the error state.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "grow overflow-y-auto p-8");
            builder.OpenElement(2, "h1");
            builder.AddContent(3, ManagePermissionGroupText.Header);
            builder.CloseElement();

            if (_errorRetrievingPermissionGroup)
            {
                RenderErrorMessage(builder, 4, "error-messages", ManagePermissionGroupText.UnableToRetrievePermissionGroupMessage);
            }
            else if (_errorRetrievingUsers)
            {
                RenderErrorMessage(builder, 5, "error-messages", General.Shared.UnableToRetrieveUsersMessage);
            }
            else if (_errorRetrievingTradingPartners)
            {
                RenderErrorMessage(builder, 6, "error-message", General.Shared.UnableToRetrieveTradingPartnersMessage);
            }
            else if (_errorRetrievingCategories)
            {
                RenderErrorMessage(builder, 7, "error-message", General.Shared.UnableToRetrieveCategoriesMessage);
            }
            else
            {
                builder.OpenComponent<DisplayOnceLoaded>(8);
                builder.AddComponentParameter(9, "LoadingWhile", !_hasPageLoaded);
                builder.AddAttribute(10, "ChildContent", (RenderFragment)RenderPageContent);
                builder.CloseComponent();
            }

            builder.CloseElement();

            // Each helper writes its own frames starting at sequence 0. Wrapping the call in a
            // region keeps those numbers from clashing with this method's.
            builder.OpenRegion(11);
            RenderControls(builder);
            builder.CloseRegion();

            builder.OpenRegion(12);
            RenderDeleteDialog(builder);
            builder.CloseRegion();
        }

        private static void RenderErrorMessage(RenderTreeBuilder builder, int sequence, string cssClass, string message)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "h3");
            builder.AddAttribute(1, "class", cssClass);
            builder.AddContent(2, message);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The EditForm has a fixed id, so the Save button rendered outside it in RenderControls
        /// can submit it through the HTML form attribute. OnSubmit is used rather than
        /// OnValidSubmit, so HandleSubmit always runs and does its own checks.
        /// </summary>
        private void RenderPageContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<EditForm>(0);
            builder.AddComponentParameter(1, "id", "addPermissionGroupForm");
            builder.AddComponentParameter(2, "class", "eds-stack eds-spacing--4");
            builder.AddComponentParameter(3, "Model", _permissionGroup);
            builder.AddComponentParameter(4, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, HandleSubmit));
            // The EditContext argument is ignored. The field markup reads straight from this
            // component's fields.
            builder.AddAttribute(5, "ChildContent", (RenderFragment<EditContext>)(context => RenderFormFields));
            builder.CloseComponent();

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "eds-stack pb-20");

            RenderAccordion(builder, 8, RenderHeading(null, General.General.Users), RenderUsers);
            RenderAccordion(builder, 9, RenderHeading("mb-4", General.General.TradingPartners), RenderTradingPartners);

            if (_categoryPermissions)
            {
                RenderAccordion(builder, 10, RenderHeading("mb-2", General.General.Categories), RenderCategories);
            }

            builder.CloseElement();
        }

        /// <summary>
        /// The FluentValidationValidator attaches validators for the model's type to the EditForm's
        /// EditContext. The ValueExpression passed to each input tells that context which model
        /// property the input edits.
        /// </summary>
        private void RenderFormFields(RenderTreeBuilder builder)
        {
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
            builder.AddContent(11, General.General.Name);
            builder.CloseElement();
            builder.OpenComponent<InputText>(12);
            builder.AddComponentParameter(13, "class", "eds-input fs-exclude");
            builder.AddComponentParameter(14, "id", "name");
            builder.AddComponentParameter(15, "DisplayName", General.General.Name);
            builder.AddComponentParameter(16, "Value", _permissionGroup.Name);
            // Writes the typed name straight onto the model. Trimming only happens later, in
            // SavePermissionGroup.
            builder.AddComponentParameter(17, "ValueChanged", EventCallback.Factory.Create<string>(this, name => _permissionGroup.Name = name));
            builder.AddComponentParameter(18, "ValueExpression", (Expression<Func<string>>)(() => _permissionGroup.Name));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "eds-form-group");
            builder.OpenComponent<Select<string>>(21);
            builder.AddComponentParameter(22, "Label", General.General.Permission);
            builder.AddComponentParameter(23, "Id", "permission");
            builder.AddComponentParameter(24, "class", "eds-input");
            builder.AddComponentParameter(25, "SelectedValue", _readOrWritePerm);
            builder.AddComponentParameter(26, "Value", _readOrWritePerm);
            // Stores the chosen option and keeps the model's PermissionType in step. For example,
            // picking the WritePermission value sets PermissionType.Write, and any other value
            // sets Read.
            builder.AddComponentParameter(27, "ValueChanged", EventCallback.Factory.Create<string>(this, value =>
            {
                _readOrWritePerm = value;
                OnPermissionChange();
            }));
            builder.AddComponentParameter(28, "ValueExpression", (Expression<Func<string>>)(() => _readOrWritePerm));
            builder.AddAttribute(29, "ChildContent", (RenderFragment)(optionsBuilder =>
            {
                optionsBuilder.OpenElement(0, "option");
                optionsBuilder.AddAttribute(1, "value", General.General.ReadPermission);
                optionsBuilder.AddContent(2, General.General.Read);
                optionsBuilder.CloseElement();
                optionsBuilder.OpenElement(3, "option");
                optionsBuilder.AddAttribute(4, "value", General.General.WritePermission);
                optionsBuilder.AddContent(5, General.General.ReadAndWrite);
                optionsBuilder.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            // The claims/settlements choice appears only when the settlements feature flag is on
            // and the tenant has both claims and settlements enabled. In other cases the save path
            // decides these values on its own.
            if (_settlementsEnabled && _tenantHasClaimsEnabled && _tenantHasSettlementsEnabled)
            {
                RenderCheckbox(builder, 30, "claims-checkbox", null, General.General.AppliesToClaims,
                    _appliesToClaims, value => _appliesToClaims = value, () => _appliesToClaims);
                RenderCheckbox(builder, 31, "settlements-checkbox", null, General.General.AppliesToSettlements,
                    _appliesToSettlements, value => _appliesToSettlements = value, () => _appliesToSettlements);
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders the users listing once users have loaded. Typing a search term stores it and
        /// re-queries the server. The new results replace _allUsers, with selected users sorted
        /// first.
        /// </summary>
        private void RenderUsers(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "w-full bg-white mt-2 rounded-xl cursor-pointer");

            if (_allUsers != null)
            {
                RenderListing(builder, 2, _allUsers, _selectedUsers, users => _selectedUsers = users, _searchUsersTerm,
                    async term =>
                    {
                        _searchUsersTerm = term;
                        await SearchUsers();
                    },
                    RenderUserColumns);
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Static column definitions for the user listing, showing name and email. The fs-exclude
        /// class is kept on both columns.
        /// </summary>
        private static void RenderUserColumns(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ListingColumn<SearchUsersRequest.User>>(0);
            builder.AddComponentParameter(1, "class", "fs-exclude");
            builder.AddComponentParameter(2, "Field", (Expression<Func<SearchUsersRequest.User, object>>)(u => u.Name));
            builder.AddComponentParameter(3, "Title", General.General.Name);
            builder.AddComponentParameter(4, "Alignment", default(Alignment));
            builder.CloseComponent();

            builder.OpenComponent<ListingColumn<SearchUsersRequest.User>>(5);
            builder.AddComponentParameter(6, "class", "fs-exclude");
            builder.AddComponentParameter(7, "Field", (Expression<Func<SearchUsersRequest.User, object>>)(u => u.Email));
            builder.AddComponentParameter(8, "Title", General.General.Email);
            builder.AddComponentParameter(9, "Alignment", default(Alignment));
            builder.CloseComponent();
        }

        /// <summary>
        /// The select-all box controls what is shown. The "include future" box appears only while
        /// select-all is ticked, and the listing appears only while it is not. Selections made in
        /// the listing are kept in _selectedTradingPartners while it is hidden.
        /// </summary>
        private void RenderTradingPartners(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "fieldset");
            builder.AddAttribute(1, "class", "eds-fieldset pl-0");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "eds-grid-form eds-grid--size-65");
            builder.OpenElement(4, "div");

            RenderCheckbox(builder, 5, null, "trading-partner-select-all", General.Shared.AppliesAllTradingPartners,
                _appliesToAllTradingPartners, value => _appliesToAllTradingPartners = value, () => _appliesToAllTradingPartners);

            if (_appliesToAllTradingPartners)
            {
                RenderCheckbox(builder, 6, null, null, General.Shared.IncludesFutureTradingPartners,
                    _appliesToFutureTradingPartners, value => _appliesToFutureTradingPartners = value, () => _appliesToFutureTradingPartners);
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Sequence numbers 7 to 9 are used only on this branch. The stable numbers let Blazor
            // diff correctly when the listing appears or disappears.
            if (_appliesToAllTradingPartners == false && _allTradingPartners != null)
            {
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "w-full bg-white rounded-xl");
                RenderListing(builder, 9, _allTradingPartners, _selectedTradingPartners, tradingPartners => _selectedTradingPartners = tradingPartners,
                    _searchTradingPartnersTerm,
                    async term =>
                    {
                        _searchTradingPartnersTerm = term;
                        await SearchTradingPartners();
                    },
                    columnsBuilder => RenderNameColumn<SearchTradingPartnersRequest.TradingPartner>(columnsBuilder, tp => tp.Name));
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Same pattern as trading partners, plus an always-visible box for including uncategorised
        /// agreements. Category selections are matched by Name rather than by an id.
        /// </summary>
        private void RenderCategories(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "fieldset");
            builder.AddAttribute(1, "class", "eds-fieldset pl-0");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "eds-grid-form eds-grid--size-65");
            builder.OpenElement(4, "div");

            RenderCheckbox(builder, 5, null, null, General.Shared.IncludeUncategorisedAgreements,
                _includeUncategorisedAgreements, value => _includeUncategorisedAgreements = value, () => _includeUncategorisedAgreements);
            RenderCheckbox(builder, 6, null, null, General.Shared.AppliesAllCategories,
                _appliesToAllCategories, value => _appliesToAllCategories = value, () => _appliesToAllCategories);

            if (_appliesToAllCategories)
            {
                RenderCheckbox(builder, 7, null, null, General.Shared.IncludesFutureCategories,
                    _appliesToFutureCategories, value => _appliesToFutureCategories = value, () => _appliesToFutureCategories);
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            if (_appliesToAllCategories == false && _allCategories != null)
            {
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "w-full bg-white rounded-xl");
                RenderListing(builder, 10, _allCategories, _selectedCategories, categories => _selectedCategories = categories,
                    _searchCategoriesTerm,
                    async term =>
                    {
                        _searchCategoriesTerm = term;
                        await SearchCategories();
                    },
                    columnsBuilder => RenderNameColumn<SearchCategoriesRequest.Category>(columnsBuilder, c => c.Name));
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Builds a single sortable "Name" column for any item type. The column shows the value
        /// selected by the given expression.
        /// </summary>
        private static void RenderNameColumn<TItem>(RenderTreeBuilder builder, Expression<Func<TItem, object>> field)
        {
            builder.OpenComponent<ListingColumn<TItem>>(0);
            builder.AddComponentParameter(1, "class", "fs-exclude");
            builder.AddComponentParameter(2, "Field", field);
            builder.AddComponentParameter(3, "Title", General.General.Name);
            builder.CloseComponent();
        }

        /// <summary>
        /// Shared wrapper around the selectable, sortable, searchable Listing. The listing reports
        /// a new selection list through onSelectedItemsChanged, and each caller uses that callback
        /// to replace its _selected* field.
        /// </summary>
        private void RenderListing<TItem>(RenderTreeBuilder builder, int sequence, ICollection<TItem> items, List<TItem> selectedItems,
            Action<List<TItem>> onSelectedItemsChanged, string searchTerm, Func<string, Task> onSearchTermChanged, RenderFragment columns)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<Listing<TItem>>(0);
            builder.AddComponentParameter(1, "Items", items);
            builder.AddComponentParameter(2, "TableClass", "eds-table w-[calc(100%+4rem)]");
            builder.AddComponentParameter(3, "SelectableRows", true);
            builder.AddComponentParameter(4, "Sortable", true);
            builder.AddComponentParameter(5, "SelectedItems", selectedItems);
            builder.AddComponentParameter(6, "SelectedItemsChanged", EventCallback.Factory.Create(this, onSelectedItemsChanged));
            builder.AddComponentParameter(7, "SearchTerm", searchTerm);
            builder.AddComponentParameter(8, "SearchTermChanged", EventCallback.Factory.Create(this, onSearchTermChanged));
            builder.AddAttribute(9, "Columns", columns);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Wraps a Checkbox in a form-group div. The container id and checkbox id are emitted only
        /// when they are non-null, and the value is bound through the given callback and
        /// expression.
        /// </summary>
        private void RenderCheckbox(RenderTreeBuilder builder, int sequence, string? containerId, string? checkboxId, string label,
            bool value, Action<bool> onValueChanged, Expression<Func<bool>> valueExpression)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            if (containerId != null)
            {
                builder.AddAttribute(1, "id", containerId);
            }
            builder.AddAttribute(2, "class", "eds-form-group eds-checkbox-form-group");
            builder.OpenComponent<Checkbox>(3);
            builder.AddComponentParameter(4, "Label", label);
            if (checkboxId != null)
            {
                builder.AddComponentParameter(5, "Id", checkboxId);
            }
            builder.AddComponentParameter(6, "Value", value);
            builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create(this, onValueChanged));
            builder.AddComponentParameter(8, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Every accordion on this page starts open and uses the default heading size.
        /// </summary>
        private static void RenderAccordion(RenderTreeBuilder builder, int sequence, RenderFragment header, RenderFragment content)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<Accordion>(0);
            builder.AddComponentParameter(1, "Open", true);
            builder.AddComponentParameter(2, "HeadingSize", default(Accordion.AccordionHeadingSize));
            builder.AddAttribute(3, "HeaderContent", header);
            builder.AddAttribute(4, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Returns a fragment instead of writing directly, so it can be passed as an accordion
        /// header. The class attribute is omitted when cssClass is null.
        /// </summary>
        private static RenderFragment RenderHeading(string? cssClass, string text) => builder =>
        {
            builder.OpenElement(0, "h2");
            if (cssClass != null)
            {
                builder.AddAttribute(1, "class", cssClass);
            }
            builder.AddContent(2, text);
            builder.CloseElement();
        };

        /// <summary>
        /// A fixed control bar with Save and Cancel grouped on one side and Delete on the other.
        /// Save submits the form by its id. Delete only opens the confirmation dialog.
        /// </summary>
        private void RenderControls(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex fixed eds-control-region py-4 px-8 justify-between");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "space-x-4");

            builder.OpenElement(4, "button");
            builder.AddAttribute(5, "class", "eds-button eds-button--prominent");
            builder.AddAttribute(6, "form", "addPermissionGroupForm");
            // Recomputed on every render, so the button state and label follow _isSaving and the
            // loaded lists.
            builder.AddAttribute(7, "Disabled", SaveButtonDisabled);
            builder.AddAttribute(8, "type", "submit");
            builder.AddAttribute(9, "aria-label", SaveMessage);
            builder.AddContent(10, SaveMessage);
            builder.CloseElement();

            builder.AddMarkupContent(11, " ");

            builder.OpenElement(12, "button");
            builder.AddAttribute(13, "class", "eds-button");
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToListing));
            builder.AddAttribute(15, "type", "submit");
            builder.AddAttribute(16, "aria-label", General.General.Cancel);
            builder.AddContent(17, General.General.Cancel);
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(18, "button");
            builder.AddAttribute(19, "class", "eds-button");
            builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeletePermissionGroup));
            builder.AddAttribute(21, "aria-label", General.General.Delete);
            builder.AddAttribute(22, "id", "delete-button");
            builder.AddContent(23, General.General.Delete);
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// The dialog's visibility is two-way bound to _isDeleting, so the dialog itself can also
        /// close it.
        /// </summary>
        private void RenderDeleteDialog(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SaveDialog>(0);
            builder.AddComponentParameter(1, "Enabled", _isDeleting);
            builder.AddComponentParameter(2, "EnabledChanged", EventCallback.Factory.Create<bool>(this, value => _isDeleting = value));
            builder.AddAttribute(3, "ChildContent", (RenderFragment)RenderDeleteConfirmation);
            builder.CloseComponent();
        }

        private void RenderDeleteConfirmation(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "h-full");
            builder.AddAttribute(2, "id", "confirm-deletion-panel");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "p-6 bg-white rounded-t");
            builder.OpenElement(5, "h2");
            builder.AddContent(6, ManagePermissionGroupText.ConfirmDeletion);
            builder.CloseElement();
            builder.OpenElement(7, "p");
            builder.AddContent(8, ManagePermissionGroupText.PermissiongroupGroupDeletionQuestion);
            builder.CloseElement();

            // Users here comes from the loaded group. The extra warning appears only when at least
            // one user is assigned.
            if (_permissionGroup.Users.Any())
            {
                builder.OpenElement(9, "p");
                builder.AddAttribute(10, "class", "font-bold");
                builder.AddContent(11, ManagePermissionGroupText.GroupHasUsersAssignedWarning);
                builder.CloseElement();
            }

            builder.CloseElement();

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "flex justify-between bg-steel-10 px-6 py-3 rounded-b border-t border-steel-20");

            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "class", "eds-button eds-button--prominent");
            builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteConfirmed));
            builder.AddAttribute(17, "type", "button");
            builder.AddAttribute(18, "id", "confirm-delete-button");
            builder.AddAttribute(19, "aria-label", General.General.Delete);
            builder.AddContent(20, General.General.Delete);
            builder.CloseElement();

            builder.AddMarkupContent(21, " ");

            builder.OpenElement(22, "button");
            builder.AddAttribute(23, "class", "eds-button ml-2");
            builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDelete));
            builder.AddAttribute(25, "type", "button");
            builder.AddAttribute(26, "aria-label", General.General.Cancel);
            builder.AddContent(27, General.General.Cancel);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// CheckIfTenantHasClaimsOrSettlementsEnabled is async void, so this method cannot await
        /// it. Control comes back at its first await, and the tenant flags fill in whenever that
        /// response arrives. The two feature-flag lookups run in parallel, and their results are
        /// read only after both finish.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            BreadcrumbsState.SetCurrentPage(General.Breadcrumbs.ManagePermissionGroup, General.Breadcrumbs.Config);
            
            CheckIfTenantHasClaimsOrSettlementsEnabled();

            var categoryTask = FeatureFlagService.IsEnabled(FeatureFlagNames.CategoryPermissions);
            var settlementsTask = FeatureFlagService.IsEnabled(FeatureFlagNames.EnableSettlements);

            await Task.WhenAll(categoryTask, settlementsTask);

            _categoryPermissions = categoryTask.Result;
            _settlementsEnabled = settlementsTask.Result;
        }

		/// <summary>
		/// Runs on every parameter change. The redirect and tenant checks run each time, but the
		/// data load is guarded by _hasPageLoaded and so happens once.
		/// </summary>
		protected override async Task OnParametersSetAsync()
        {
            if (PermissionGroupId is null)
            {
                NavigateToListing();
                return;
            }
            
            if (ActiveTenant is not null)
            {
                // ??= records the tenant only on the first pass. The comparison on the next line
                // can therefore only fail after the tenant changes.
                _cachedTenantKey ??= ActiveTenant.Id;
                if (_cachedTenantKey != ActiveTenant.Id)
                {
                    NavigateToListing();
                    return;
                }
                
                if (_hasPageLoaded == false)
                {
                    // The permission check runs first. A non-admin is sent home, but the loading
                    // below still continues in this call.
                    await GetPermissions();
                    // The three searches use the current (initially empty) search terms and run in
                    // parallel. The group is fetched only when all three succeeded, because
                    // GetPermissionGroup filters each _all* list and those must be non-null.
                    await Task.WhenAll(
                        SearchUsers(),
                        SearchTradingPartners(),
                        SearchCategories()
                    );
                    
                    if (_errorRetrievingUsers == false && _errorRetrievingTradingPartners == false && _errorRetrievingCategories == false)
                    {
                        await GetPermissionGroup();
                    }

                    _hasPageLoaded = true;
                }
            }
        }

        /// <summary>
        /// Only platform and tenant admins may stay on this page; any other user type is redirected
        /// to the tenant home.
        /// </summary>
        private async Task GetPermissions()
        {
            var permissions = await PermissionsService.GetPermissionsForTenant(ActiveTenant!);
            
            if (permissions.UserType is not (UserType.PlatformAdmin or UserType.TenantAdmin))
            {
                NavigateToHome();
            }
        }
        
        /// <summary>
        /// Copies the stored group into the model and fields. It turns stored ids (and category
        /// names) into selected rows by matching them against the loaded lists, so items missing
        /// from those lists are not selected. On failure it only sets the error flag.
        /// </summary>
        private async Task GetPermissionGroup()
        {
            var permissionGroupResult = await Mediator.Send(new GetPermissionGroupRequest(PermissionGroupId!.Value));

            if (permissionGroupResult.IsSuccess)
            {
                var permissionGroupResponse = permissionGroupResult.Payload;
                
                _permissionGroup.Name = permissionGroupResponse.Name;
                _permissionGroup.PermissionType = permissionGroupResponse.PermissionType;
                _permissionGroup.Users = permissionGroupResponse.Users;
                // Only Write changes the select. Any other stored type leaves _readOrWritePerm at
                // its initial ReadPermission value.
                _readOrWritePerm = permissionGroupResponse.PermissionType ==  PermissionType.Write ? General.General.WritePermission : _readOrWritePerm;

                _selectedUsers = _allUsers!.Where(u => permissionGroupResponse.Users.Contains(u.Id)).ToList();
                _selectedTradingPartners = _allTradingPartners!.Where(tp => permissionGroupResponse.TradingPartners.Contains(tp.Id)).ToList();
                _selectedCategories = _allCategories!.Where(c => permissionGroupResponse.Categories.Contains(c.Name)).ToList();
                
                // Reorders the lists so the items just selected appear first, which needs the
                // _selected* lists assigned above.
                OrderListings();

                // "All" is ticked when the server says so, or when every loaded partner is
                // selected. For example, 5 of 5 gives true while 4 of 5 gives false, and two empty
                // lists also give true. The "future" flag comes only from the server value.
                _appliesToAllTradingPartners = permissionGroupResponse.HasAccessToAllTradingPartners ||
                                               _selectedTradingPartners.Count == _allTradingPartners!.Count;
                _appliesToFutureTradingPartners = permissionGroupResponse.HasAccessToAllTradingPartners;
                
                if (permissionGroupResponse.HasAccessToAllTradingPartners)
                {
                    // With server-side all-access, every loaded partner is shown as selected.
                    _selectedTradingPartners = _allTradingPartners!.ToList();
                }
                
                // Same rule for categories: the server flag, or a selection count equal to the
                // loaded count.
                _appliesToAllCategories = permissionGroupResponse.HasAccessToAllCategories ||
                                          _selectedCategories.Count == _allCategories!.Count;
                _appliesToFutureCategories = permissionGroupResponse.HasAccessToAllCategories;
                
                if (permissionGroupResponse.HasAccessToAllCategories)
                {
                    _selectedCategories = _allCategories!.ToList();
                }
                
                _appliesToClaims = permissionGroupResponse.AppliesToClaims;
                _appliesToSettlements = permissionGroupResponse.AppliesToSettlements;
                _includeUncategorisedAgreements = permissionGroupResponse.IncludeUncategorisedAgreements;

            }
            else
            {
                _errorRetrievingPermissionGroup = true;
            }
        }

        /// <summary>
        /// Assumes all three lists have loaded. It is called only after GetPermissionGroup's
        /// successful path.
        /// </summary>
        private void OrderListings()
        {
            OrderUserListing(_allUsers!);
            OrderTradingPartnerListing(_allTradingPartners!);
            OrderCategoriesListing(_allCategories!);
        }

        /// <summary>
        /// Sorts on a bool descending, so selected users (true) come before unselected ones, and
        /// each group is sorted by name. The result replaces _allUsers.
        /// </summary>
        private void OrderUserListing(IEnumerable<SearchUsersRequest.User> users)
        {
            _allUsers = users
                .OrderByDescending(u => _selectedUsers.Select(su => su.Id).Contains(u.Id))
                .ThenBy(u => u.Name)
                .ToList();
        }

        private void OrderTradingPartnerListing(IEnumerable<SearchTradingPartnersRequest.TradingPartner> tradingPartners)
        {
            _allTradingPartners = tradingPartners
                .OrderByDescending(t => _selectedTradingPartners.Select(st => st.Id).Contains(t.Id))
                .ThenBy(t => t.Name)
                .ToList();
        }

        /// <summary>
        /// Categories are matched by Name, consistent with how they are selected and saved.
        /// </summary>
        private void OrderCategoriesListing(IEnumerable<SearchCategoriesRequest.Category> categories)
        {
            _allCategories = categories
                .OrderByDescending(c => _selectedCategories.Select(sc => sc.Name).Contains(c.Name))
                .ThenBy(c => c.Name)
                .ToList();
        }
        

        /// <summary>
        /// Queries users with the current search term. On success the results replace _allUsers,
        /// sorted selected-first; on failure the users error flag is set.
        /// </summary>
        private async Task SearchUsers()
        {
            var searchUsersResult = await Mediator.Send(new SearchUsersRequest(_searchUsersTerm));

            if (searchUsersResult.IsSuccess)
            {
                OrderUserListing(searchUsersResult.Payload);
            }
            else
            {
                _errorRetrievingUsers = true;
            }
        }

        /// <summary>
        /// Same flow for trading partners. It is also called from SavePermissionGroup to reload the
        /// unfiltered list.
        /// </summary>
        private async Task SearchTradingPartners()
        {
            var searchRequest = new SearchTradingPartnersRequest(_searchTradingPartnersTerm);
            var searchTradingPartnersResult = await Mediator.Send(searchRequest);

            if (searchTradingPartnersResult.IsSuccess)
            {
               OrderTradingPartnerListing(searchTradingPartnersResult.Payload);
            }
            else
            {
                _errorRetrievingTradingPartners = true;
            }
        }
        
        private async Task SearchCategories()
        {
            var searchRequest = new SearchCategoriesRequest(_searchCategoriesTerm);
            var searchCategoriesResult = await Mediator.Send(searchRequest);

            if (searchCategoriesResult.IsSuccess)
            {
                OrderCategoriesListing(searchCategoriesResult.Payload);
            }
            else
            {
                _errorRetrievingCategories = true;
            }
        }

        /// <summary>
        /// Turns the select's string value into the model's enum; any value other than
        /// WritePermission counts as Read.
        /// </summary>
        private void OnPermissionChange()
        {
            _permissionGroup.PermissionType = _readOrWritePerm == General.General.WritePermission ? PermissionType.Write : PermissionType.Read;
        }
        
        /// <summary>
        /// Sets _isSaving first so the button shows the saving label, and clears it on every early
        /// return. The name is trimmed before the duplicate-name check, so that check sees the
        /// trimmed value.
        /// </summary>
        private async Task SavePermissionGroup()
        {
            _isSaving = true;
            _permissionGroup.Name = _permissionGroup.Name.Trim();
            
            if (await CheckIfPermissionGroupNameIsAlreadyInUse())
            {
                _isSaving = false;
                return;
            }
            
            // When "all" is chosen without "future", the ids of every listed partner are saved. If
            // a search term had filtered the list, it is cleared and the full list reloaded first.
            // For example, the term "ab" might show 2 of 10 partners; after the reload all 10 ids
            // are stored.
            if (_appliesToAllTradingPartners && _appliesToFutureTradingPartners == false &&
                string.IsNullOrEmpty(_searchTradingPartnersTerm) == false)
            {
                _searchTradingPartnersTerm = string.Empty;
                await SearchTradingPartners();

                if (_errorRetrievingTradingPartners)
                {
                    _isSaving = false;
                    return;
                }
            }

            // Must run after that reload, because it reads _allTradingPartners.
            HandleAppliesToAllLogic();            
            
            _permissionGroup.Users = _selectedUsers.Select(u => u.Id);

            // Picks the claims/settlements values. With the flag on and both tenant features
            // enabled, the user's choice is used. With settlements only, the result is settlements
            // true and claims false. In every other case, including the tenant request failing, it
            // is claims true and settlements false.
            if (_settlementsEnabled && _tenantHasSettlementsEnabled && _tenantHasClaimsEnabled)
            {
                _permissionGroup.AppliesToClaims = _appliesToClaims;
                _permissionGroup.AppliesToSettlements = _appliesToSettlements;
            }
            else if (_settlementsEnabled && _tenantHasSettlementsEnabled && _tenantHasClaimsEnabled == false)
            {
                _permissionGroup.AppliesToSettlements = true;
                _permissionGroup.AppliesToClaims = false;
            }
            else
            {
                _permissionGroup.AppliesToClaims = true;
                _permissionGroup.AppliesToSettlements = false;
            }

            _permissionGroup.IncludeUncategorisedAgreements = _includeUncategorisedAgreements;

            await SendSavePermissionGroupRequest();
        }

        /// <summary>
        /// Validation failures stop the submit, showing a warning toast and making no server call.
        /// The claims/settlements values are set here and then set again the same way in
        /// SavePermissionGroup.
        /// </summary>
        private async Task HandleSubmit()
        {
            if (PermissionGroupIsValid() == false)
            {
                _isSaving = false;
                return;
            }
            
            if (_settlementsEnabled && _tenantHasSettlementsEnabled && _tenantHasClaimsEnabled)
            {
                _permissionGroup.AppliesToClaims = _appliesToClaims;
                _permissionGroup.AppliesToSettlements = _appliesToSettlements;
            }
            else if (_settlementsEnabled && _tenantHasSettlementsEnabled && _tenantHasClaimsEnabled == false)
            {
                _permissionGroup.AppliesToSettlements = true;
                _permissionGroup.AppliesToClaims = false;
            }
            else
            {
                _permissionGroup.AppliesToClaims = true;
                _permissionGroup.AppliesToSettlements = false;
            }
            
            await SavePermissionGroup();
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, each raising a warning toast. The
        /// name is checked as typed, before trimming, so a whitespace-only name fails the first
        /// check.
        /// </summary>
        private bool PermissionGroupIsValid()
        {
            if (string.IsNullOrWhiteSpace(_permissionGroup.Name))
            {
                ToastService.RaiseWarning(General.Shared.EmptyPermissionGroupName);
                return false;
            }

            if (_permissionGroup.Name.Length > 100)
            {
                ToastService.RaiseWarning(PermissionGroupsShared.NameCannotBeLongerThan100Characters);
                return false;   
            }

            // Blocks saving when the claims/settlements checkboxes are shown and both are
            // unticked.
            if (_settlementsEnabled && _tenantHasClaimsEnabled && _tenantHasSettlementsEnabled &&
                _appliesToClaims == false && _appliesToSettlements == false)
            {
                ToastService.RaiseWarning(General.Shared.UnableToSavePermissionGroupWithoutCheckboxWarning);
                return false;
            }

            // Unless "all" trading partners is ticked, at least one partner must be selected.
            // Categories have no such requirement.
            if (_appliesToAllTradingPartners == false && _selectedTradingPartners.Any() == false)
            {
                ToastService.RaiseWarning(PermissionGroupsShared
                    .TradingPartnerMustBeSelected);
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// On a failed request the flags keep their current values and nothing is reported to the
        /// user.
        /// </summary>
        private async void CheckIfTenantHasClaimsOrSettlementsEnabled()
        {
            var tenantProperties = await Mediator.Send(new RetrieveTenantPropertiesRequest());

            if (tenantProperties.IsSuccess == false)
            {
                return;
            }
            
            _tenantHasClaimsEnabled = tenantProperties.Payload.ClaimsEnabled;
            _tenantHasSettlementsEnabled = tenantProperties.Payload.SettlementsEnabled;
        }

        /// <summary>
        /// Closes the dialog before sending, so it does not stay open while the request runs. On
        /// success the user is taken to the listing; on failure an error toast is shown and the
        /// page stays.
        /// </summary>
        private async Task DeleteConfirmed()
        {
            _isDeleting = false;
            var deleteResult = await Mediator.Send(new DeletePermissionGroupRequest(PermissionGroupId!.Value));

            if (deleteResult.IsSuccess)
            {
                ToastService.RaiseSuccess(ManagePermissionGroupText.PermissionGroupDeletedMessage);
                NavigateToListing();
            }
            else
            {
                ToastService.RaiseError(ManagePermissionGroupText.UnableToDeletePermissionGroupMessage);
            }
        }
        
        /// <summary>
        /// Returns true when the save should stop: either the check itself failed or the name is
        /// already taken. The group's own id is sent along with the model.
        /// </summary>
        private async Task<bool> CheckIfPermissionGroupNameIsAlreadyInUse()
        {
            var isDuplicateResult = await Mediator.Send(new CheckDuplicatePermissionGroupNamesOnUpdateRequest(_permissionGroup, PermissionGroupId!.Value));

            if (isDuplicateResult.IsError)
            {
                ToastService.RaiseError(PermissionGroupsShared.PermissionGroupNameValidationErrorMessage);
                return true;
            }

            if (isDuplicateResult.IsSuccess && isDuplicateResult.Payload)
            {
                ToastService.RaiseError(PermissionGroupsShared.PermissionGroupNameExistsMessage);
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Turns the checkbox state into what is stored, starting from both HasAccessToAll flags
        /// cleared. All plus future sets the flag and saves an empty partner list. All without
        /// future saves every listed id. Otherwise it saves the ticked partners.
        /// </summary>
        private void HandleAppliesToAllLogic()
        {
            _permissionGroup.HasAccessToAllTradingPartners = false;
            _permissionGroup.HasAccessToAllCategories = false;

            if (_appliesToAllTradingPartners == true && _appliesToFutureTradingPartners == true)
            {
                _permissionGroup.HasAccessToAllTradingPartners = true;
                _permissionGroup.TradingPartners = new List<Guid>();
            }
            else if (_appliesToAllTradingPartners == true && _appliesToFutureTradingPartners == false)
            {
                _permissionGroup.TradingPartners = _allTradingPartners!.Select(tp => tp.Id);
            }
            else
            {
                _permissionGroup.TradingPartners = _selectedTradingPartners.Select(tp => tp.Id);
            }
            
            // Categories follow the same rule, except that the all-plus-future branch only sets
            // the flag and leaves Categories on the model as it already was.
            if (_appliesToAllCategories)
            {
                if (_appliesToFutureCategories)
                {
                    _permissionGroup.HasAccessToAllCategories = true;
                }
                else
                {
                    _permissionGroup.Categories = _allCategories!.Select(c => c.Name);
                }
            }
            else
            {
                _permissionGroup.Categories = _selectedCategories.Select(c => c.Name);
            }
        }
        
        /// <summary>
        /// _isSaving is cleared as soon as the response arrives, whatever the outcome. On success
        /// the user is taken to the listing; on failure an error toast is shown and the form stays
        /// editable.
        /// </summary>
        private async Task SendSavePermissionGroupRequest()
        {
            var savePermissionGroupResult = await Mediator.Send(new SavePermissionGroupRequest(_permissionGroup, PermissionGroupId!.Value));
            _isSaving = false;

            if (savePermissionGroupResult.IsSuccess)
            {
                ToastService.RaiseSuccess(PermissionGroupsShared.PermissionGroupSavedMessage);
                NavigateToListing();
            }
            else
            {
                ToastService.RaiseError(PermissionGroupsShared.UnableToSavePermissionGroupMessage);
            }
        }

        private void DeletePermissionGroup()
        {
            _isDeleting = true;
        }

        private void CancelDelete()
        {
            _isDeleting = false;
        }

        /// <summary>
        /// Both navigation targets are built from the route's TenantIdentifier, so the user stays
        /// inside the same tenant's paths.
        /// </summary>
        private void NavigateToListing()
        {
            NavManager.NavigateTo($"/{TenantIdentifier}/permission-groups");
        }

        private void NavigateToHome()
        {
            NavManager.NavigateTo($"/{TenantIdentifier}");
        }
    }
}
