/*
 * Lists a tenant's settlement payments in a filterable grid and lets the user allocate a payment
 * that has no settlement to one chosen settlement. On each parameter set the component checks the
 * payments feature flag, pins the first tenant it sees, checks settlements write permission, fills
 * the status options and runs a search. Filter controls write into one shared
 * SearchSettlementsPaymentsRequest, which is sent only on form submit, on reset, or after an
 * allocation. Allocation runs in a fixed order: HandleAttachSettlement loads allocatable
 * settlements and opens a drawer, the drawer's listing fills the selection list, and
 * AttachPaymentToSettlement sends the allocation, refreshes the grid and closes the drawer. The
 * markup is built by hand in render-tree methods whose sequence numbers carry on from one method
 * to the next.
 */
using System.Linq.Expressions;
using Blazored.FluentValidation;
using ClaimsManagement.Client.Features.Permissions;
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Client.Features.Shared.PartnerPicker;
using ClaimsManagement.Client.Infrastructure.FeatureFlags;
using ClaimsManagement.Client.Infrastructure.Toast;
using ClaimsManagement.Client.State;
using ClaimsManagement.Languages.Features.Payments;
using ClaimsManagement.Shared.Features.Payments.PaymentsListing.Settlements;
using ClaimsManagement.Shared.Features.Payments.PaymentsListing.Settlements.SettlementPaymentAllocation;
using ClaimsManagement.Shared.Features.Shared;
using ClaimsManagement.Shared.Infrastructure.FeatureFlags;
using Enable.Design.Drawer;
using Enable.Design.Filters;
using Enable.Design.Grids.Grid;
using Enable.Design.Grids.Listing;
using Enable.EnumDisplayName;
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ClaimsManagement.Client.Features.Payments.PaymentsListing.Helpers;

namespace ClaimsManagement.Client.Features.Payments.PaymentsListing.Settlements;

/// <summary>
/// The TenantIdentifier route segment is reused to build every navigation target and link on this
/// page.
/// </summary>
[Authorize]
[Route("/{TenantIdentifier}/settlements-payments")]
public class SettlementsPaymentsListingPage : ComponentBase
{
    /// <summary>
    /// Cascaded from a parent; while it is null OnParametersSetAsync skips permissions and search,
    /// so IsInitiallyLoading stays true and the page keeps showing its loading state.
    /// </summary>
    [CascadingParameter] private TenantSettingMapping? ActiveTenant { get; set; }
    [Parameter] public string TenantIdentifier { get; set; } = null!;

    /// <summary>
    /// Both filter references are assigned by component reference capture during rendering, so they
    /// are null until the first render; ClearSelectedFilters calls Reset on each of them.
    /// </summary>
    private PartnerPickerFilter _partnerPickerFilter = null!;
    private SingleSelectFilter _statusSelector = null!;

    [Inject] private IFeatureFlagService FeatureFlagService { get; set; } = null!;
    [Inject] private IPermissionsService PermissionsService { get; set; } = null!;
    [Inject] private IMediator Mediator { get; set; } = null!;
    [Inject] private EnableToastService ToastService { get; set; } = null!;
    [Inject] private NavigationManager NavManager { get; set; } = null!;
    [Inject] private BreadcrumbsState BreadcrumbsState { get; set; } = null!;
    /// <summary>
    /// Status options for the filter, with keys from EnumHelpers.GetAsDictionary and display names
    /// as values; the keys become filter record Ids that HandleStatusSelected parses as int.
    /// </summary>
    private readonly Dictionary<string, string> _statuses = [];
    /// <summary>
    /// Holds the pending status choice; SearchPayments copies it into the request as a
    /// PaymentStatus, so picking a status alone does not refresh the grid.
    /// </summary>
    private int? SelectedStatus { get; set; } = null;
    private Drawer CreatePaymentDrawer { get; set; } = null!;

    /// <summary>
    /// One request instance is shared by the filter handlers, the EditForm model and
    /// SearchPayments, so filter changes build up here until the next search sends them.
    /// </summary>
    private readonly SearchSettlementsPaymentsRequest _searchPaymentRequest = new();
    private bool _paymentsEnabled;
    /// <summary>
    /// First tenant Id seen by this component instance, used to detect a tenant switch on a later
    /// parameter set.
    /// </summary>
    private Guid? _cachedTenantKey;
    /// <summary>
    /// IsInitiallyLoading gates the whole page and goes false after the first search finishes;
    /// _isLoading gates only the grid area and is raised around each search.
    /// </summary>
    private bool IsInitiallyLoading { get; set; } = true;
    private bool _isLoading;
    /// <summary>
    /// Null until a search succeeds; a failed search leaves the previous list in place, and
    /// RenderPayments shows an error heading while it is still null.
    /// </summary>
    private ICollection<SearchSettlementsPaymentsRequest.Payment>? _payments;

    /// <summary>
    /// Selection from the drawer's listing; SelectedItemsChanged replaces the whole list,
    /// HandleCloseAttachClaim empties it, and Save stays disabled while it is empty.
    /// </summary>
    private List<GetAllocatableSettlementsForPaymentRequest.SettlementForPaymentAllocation> _selectedSettlementForAllocation = [];
    private Drawer AttachClaimDrawer { get; set; } = null!;
    /// <summary>
    /// Set by HandleAttachSettlement before the drawer opens; RenderAttachClaimBody renders nothing
    /// while this or _selectedPayment is null.
    /// </summary>
    private ICollection<GetAllocatableSettlementsForPaymentRequest.SettlementForPaymentAllocation>? _settlementsForSelectedPayment;
    private SearchSettlementsPaymentsRequest.Payment? _selectedPayment;


    protected override async Task OnParametersSetAsync()
    {
        // Checked on every parameter set; the navigation below is requested without returning, so
        // the rest of this pass still runs.
        _paymentsEnabled = await FeatureFlagService.IsEnabled(FeatureFlagNames.ClaimsPayments);
        
        if (!_paymentsEnabled)
        {
            NavigateToHomePage();
        }
        
        BreadcrumbsState.SetCurrentPage(
            Languages.General.Breadcrumbs.Payments,
            Languages.General.Breadcrumbs.Settlements);

        if (ActiveTenant != null)
        {
            // The ??= stores the Id on the first pass, then compares it against later values. For
            // example, tenant A is cached on the first call; a later call with tenant B compares A
            // with B, finds them unequal, and navigates home without loading data.
            if ((_cachedTenantKey ??= ActiveTenant.Id) != ActiveTenant.Id)
            {
                NavigateToHomePage();
                return;
            }

            // Permissions are awaited before statuses and the search, so a tenant without write
            // permission is sent home before payment data is requested.
            await GetPermissions();
            
            // Runs on every parameter set; because GetStatuses uses TryAdd, repeat passes leave
            // existing entries as they are.
            GetStatuses();
            await SearchPayments();
        }
    }

    /// <summary>
    /// Navigates home when the tenant lacks settlements write permission. `_isLoading` is raised around
    /// the permissions call so the payments area shows its loading state meanwhile.
    /// </summary>
    private async Task GetPermissions()
    {
        // Raising _isLoading here means the grid area shows its loading state while the
        // permissions call is in flight.
        _isLoading = true;
        
        var permissions = await PermissionsService.GetPermissionsForTenant(ActiveTenant!);
        var hasWritePermission = permissions.HasSettlementsWritePermission;

        if (!hasWritePermission)
        {
            NavigateToHomePage();
        }

        _isLoading = false;
    }

    private void GetStatuses()
    {
        var statuses = ClaimsManagement.Client.Helpers.EnumHelpers.GetAsDictionary<PaymentStatus>();
        foreach (var status in statuses)
        {
            // TryAdd skips keys already present instead of throwing ArgumentException as Add
            // would, which keeps repeated calls from failing.
            _statuses.TryAdd(status.Key, status.Value.GetDisplayName());
        }
    }
    private void HandlePartnersCleared()
    {
        // Clears the partner filter only; the grid is not refreshed until the next search.
        _searchPaymentRequest.PartnerIds.Clear();
    }
    private void HandleSinglePartnerSelected(Guid selectedPartner)
    {
        // Appends without clearing first, so if B is picked after A through this path, the list
        // holds both A and B.
        _searchPaymentRequest.PartnerIds.Add(selectedPartner);
    }
    private void HandleMultiplePartnerSelected(Guid[] selectedPartners)
    {
        // Replaces the whole set, so the request matches the picker's current multi-selection
        // exactly.
        _searchPaymentRequest.PartnerIds.Clear();
        _searchPaymentRequest.PartnerIds.AddRange(selectedPartners);
    }
    private void HandleInitialPartnerSelection(Guid? selectedPartner)
    {
        // Null means the picker started with no partner, and the request's list is left unchanged.
        if (selectedPartner != null)
            _searchPaymentRequest.PartnerIds.Add(selectedPartner.Value);
    }

    private async Task HandleAttachSettlement(SearchSettlementsPaymentsRequest.Payment payment)
    {
        // Stored before the request, so after a failure it stays set even though the drawer is not
        // opened.
        _selectedPayment = payment;

        var result = await Mediator.Send(new GetAllocatableSettlementsForPaymentRequest(payment.Id));

        if (result.IsSuccess)
        {
            // The payload is stored before Open so that the drawer body renders with data when it
            // appears.
            _settlementsForSelectedPayment = result.Payload;
            await AttachClaimDrawer.Open();
        }
        else
        {
            ToastService.RaiseError(Languages.Features.Payments.Payments.ErrorRetrievingSettlementsForPayment);
        }
    }

    private async Task AttachPaymentToSettlement()
    {
        // SingleOrDefault gives null for an empty selection, which returns early, and throws
        // InvalidOperationException if the list holds more than one item.
        var selectedClaim = _selectedSettlementForAllocation.SingleOrDefault();

        if (selectedClaim == null)
        {
            return;
        }

        // _selectedPayment is set by HandleAttachSettlement before the drawer opens and is cleared
        // only by HandleCloseAttachClaim, so it is present while the Save button can be used.
        var request = new AllocatePaymentToSettlementRequest(_selectedPayment!.Id, selectedClaim.Id);
        var result = await Mediator.Send(request);

        if (result.IsSuccess)
        {
            // The toast reads _selectedPayment.Reference, so it must run before
            // HandleCloseAttachClaim sets _selectedPayment to null.
            ToastService.RaiseSuccess(string.Format(Languages.Features.Payments.Payments.SettlementPaymentAllocatedMessage,
                _selectedPayment.Reference, selectedClaim.Name));

            // Refreshing first lets the allocated payment show its settlement in the grid; closing
            // afterwards resets the drawer state.
            await SearchPayments();
            await HandleCloseAttachClaim();
        }
        else
        {
            ToastService.RaiseError(Languages.Features.Payments.Payments.ErrorAttachingPaymentToSettlementMessage);
        }
    }

    /// <summary>
    /// Resets every filter field on the shared request, resets the filter components so they match,
    /// then searches.
    /// </summary>
    private async Task ClearSelectedFilters()
    {
        _searchPaymentRequest.SearchString = null;
        _searchPaymentRequest.PartnerIds.Clear();
        _searchPaymentRequest.Status = null;
        // SelectedStatus must be cleared too, because SearchPayments rebuilds Status from it and
        // would otherwise put the old status back.
        SelectedStatus = null;
        _searchPaymentRequest.StartDate = null;
        _searchPaymentRequest.EndDate = null;
        // Relies on the captured component references, which exist only after the filters have
        // rendered.
        await _partnerPickerFilter.Reset();
        await _statusSelector.Reset();
        await SearchPayments();
    }

    private void HandleStatusSelected(SingleSelectFilter.FilterRecord? status)
    {
        // The option Id is parsed as an int, so a non-numeric Id makes int.Parse throw
        // FormatException; null (cleared) maps to no status.
        SelectedStatus = status == null ? null : int.Parse(status.Id);
    }

    private async Task SearchPayments()
    {
        _isLoading = true;
        // The int is cast to PaymentStatus by its underlying value; null leaves the status filter
        // off.
        _searchPaymentRequest.Status = SelectedStatus == null ? null : (PaymentStatus)SelectedStatus;
        var result = await Mediator.Send(_searchPaymentRequest);

        if (result.IsSuccess)
        {
            // The payload replaces the list only on success.
            _payments = result.Payload;
        }
        else
        {
            // On failure the previous results stay on screen and an error toast is raised.
            var error = Languages.Features.Payments.Payments.ErrorRetrievingPaymentDataMessage;
            ToastService.RaiseError(error);
        }

        // Cleared whatever the outcome, so the page leaves its initial loading state after the
        // first attempt even if the search failed.
        IsInitiallyLoading = false;
        _isLoading = false;
    }
    
    /// <summary>
    /// Closes the drawer and then drops the payment, its settlements and the selection, so
    /// reopening for another payment starts empty.
    /// </summary>
    private async Task HandleCloseAttachClaim()
    {
        await AttachClaimDrawer.Close();
        _selectedPayment = null;
        _settlementsForSelectedPayment = null;
        _selectedSettlementForAllocation.Clear();
    }

    /// <summary>
    /// The two false arguments mean no forced full page load and no history replacement, so this is
    /// client-side navigation that adds a history entry.
    /// </summary>
    private void NavigateToHomePage() => NavManager.NavigateTo($"/{TenantIdentifier}", false, false);
    
    /// <summary>
    /// Client-side navigation to the add-payment route for the same tenant.
    /// </summary>
    private void CreatePayment() => NavManager.NavigateTo($"/{TenantIdentifier}/add-settlement-payment", false, false);

    /// <summary>
    /// Render-tree sequence numbers must be unique and stable inside each fragment for Blazor's
    /// diffing; gaps appear where a nested render method uses the numbers in between.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "grow overflow-y-auto p-8");
        builder.OpenComponent<DisplayOnceLoaded>(2);
        // The outer loader waits only for the first search through IsInitiallyLoading.
        builder.AddComponentParameter(3, "LoadingWhile", IsInitiallyLoading);
        // The method group is converted to a RenderFragment, so the page content is built only
        // when DisplayOnceLoaded renders its child content.
        builder.AddAttribute(4, "ChildContent", (RenderFragment)RenderPageContent);
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void RenderPageContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(5, "div");
        builder.OpenElement(6, "h1");
        builder.AddContent(7, Languages.Features.Payments.Payments.SettlementsPaymentsHeader);
        builder.CloseElement();
        builder.CloseElement();
        // Markup content here is only whitespace text between sibling elements.
        builder.AddMarkupContent(8, "\n        ");

        builder.OpenComponent<EditForm>(9);
        builder.AddComponentParameter(10, "Model", _searchPaymentRequest);
        // SearchPayments runs only after the EditForm validates the shared request through the
        // FluentValidationValidator placed in RenderFilters.
        builder.AddComponentParameter(11, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, SearchPayments));
        builder.AddComponentParameter(12, "class", "filter-container m-0");
        // The EditContext argument is ignored; the filters bind directly to the shared request
        // field.
        builder.AddAttribute(13, "ChildContent", (RenderFragment<EditContext>)(_ => RenderFilters));
        builder.CloseComponent();
        // The sequence resumes at 68 because RenderFilters uses 14 to 67.
        builder.AddMarkupContent(68, "\n        ");

        builder.OpenComponent<DisplayOnceLoaded>(69);
        // The inner loader follows _isLoading, so the grid area alone shows loading on later
        // searches.
        builder.AddComponentParameter(70, "LoadingWhile", _isLoading);
        builder.AddAttribute(71, "ChildContent", (RenderFragment)RenderPayments);
        builder.CloseComponent();
        // The sequence resumes at 162 because RenderPayments and its nested fragments use 72 to
        // 161.
        builder.AddMarkupContent(162, "\n        ");

        builder.OpenComponent<Drawer>(163);
        builder.AddAttribute(164, "BodyContent", (RenderFragment)RenderAttachClaimBody);
        // 199 follows the body range of 165 to 198 used by RenderAttachClaimBody and its columns.
        builder.AddAttribute(199, "ControlRegionContent", (RenderFragment)RenderAttachClaimControls);
        // Captures the drawer instance so that HandleAttachSettlement and HandleCloseAttachClaim
        // can open and close it.
        builder.AddComponentReferenceCapture(210, component => AttachClaimDrawer = (Drawer)component);
        builder.CloseComponent();
    }

    private void RenderFilters(RenderTreeBuilder builder)
    {
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "eds-filter-layout");
        // Validates the EditForm model, which is the shared search request, when the form is
        // submitted.
        builder.OpenComponent<FluentValidationValidator>(16);
        builder.CloseComponent();
        builder.AddMarkupContent(17, "\n                ");

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "eds-form-group col-start-1");
        builder.OpenComponent<SearchBar>(20);
        builder.AddComponentParameter(21, "Label", Languages.Features.Payments.Payments.SearchByPaymentReference);
        // SearchString and SearchStringChanged form a two-way binding that only updates the
        // request; searching waits for submit.
        builder.AddComponentParameter(22, "SearchString", _searchPaymentRequest.SearchString);
        builder.AddComponentParameter(23, "SearchStringChanged",
            EventCallback.Factory.Create<string>(this, value => _searchPaymentRequest.SearchString = value));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(24, "\n                ");

        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "eds-filter-layout--filters");

        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "fs-exclude");
        builder.OpenComponent<PartnerPickerFilter>(29);
        // Multi-select picker whose four callbacks feed the partner handlers above, which edit the
        // request's PartnerIds list.
        builder.AddComponentParameter(30, "IsMultiSelect", true);
        builder.AddComponentParameter(31, "ShowPartnersInClaimsContext", false);
        builder.AddComponentParameter(32, "Label", Languages.General.General.Partner);
        builder.AddComponentParameter(33, "OnTradingPartnersCleared", EventCallback.Factory.Create(this, HandlePartnersCleared));
        builder.AddComponentParameter(34, "OnSingleTradingPartnersSelected", EventCallback.Factory.Create<Guid>(this, HandleSinglePartnerSelected));
        builder.AddComponentParameter(35, "OnMultipleTradingPartnersSelected", EventCallback.Factory.Create<Guid[]>(this, HandleMultiplePartnerSelected));
        builder.AddComponentParameter(36, "OnInitialPartnerSelection", EventCallback.Factory.Create<Guid?>(this, HandleInitialPartnerSelection));
        builder.AddComponentReferenceCapture(37, component => _partnerPickerFilter = (PartnerPickerFilter)component);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(38, "\n                    ");

        builder.OpenComponent<SingleSelectFilter>(39);
        builder.AddComponentParameter(40, "Label", Languages.General.General.Status);
        builder.AddComponentParameter(41, "FilterClosed", EventCallback.Factory.Create<SingleSelectFilter.FilterRecord>(this, HandleStatusSelected));
        builder.AddComponentParameter(42, "IncludeClearPanel", true);
        // Options are ordered by their string Id, so the order is textual: Ids "10" and "2" sort
        // with "10" first.
        builder.AddComponentParameter(43, "Options", _statuses
            .Select(o => new SingleSelectFilter.FilterRecord(o.Key, o.Value))
            .OrderBy(o => o.Id)
            .ToArray());
        // Reference used by ClearSelectedFilters to reset the shown status choice.
        builder.AddComponentReferenceCapture(44, component => _statusSelector = (SingleSelectFilter)component);
        builder.CloseComponent();
        builder.AddMarkupContent(45, "\n                    ");

        builder.OpenComponent<DateRangeFilter>(46);
        builder.AddComponentParameter(47, "Label", Languages.General.General.Dates);
        // Start and end dates are bound two-way to the request like the search string and are sent
        // on the next search.
        builder.AddComponentParameter(48, "StartDateValue", _searchPaymentRequest.StartDate);
        builder.AddComponentParameter(49, "StartDateValueChanged",
            EventCallback.Factory.Create<DateOnly?>(this, value => _searchPaymentRequest.StartDate = value));
        builder.AddComponentParameter(50, "EndDateValue", _searchPaymentRequest.EndDate);
        builder.AddComponentParameter(51, "EndDateValueChanged",
            EventCallback.Factory.Create<DateOnly?>(this, value => _searchPaymentRequest.EndDate = value));
        builder.CloseComponent();
        builder.AddMarkupContent(52, "\n                    ");

        builder.OpenElement(53, "div");
        builder.AddAttribute(54, "class", "flex flex-row space-y-0 space-x-4 col-start-2 row-start-3 3xl:col-start-4 3xl:row-start-2");
        builder.OpenElement(55, "button");
        // The Reset button runs ClearSelectedFilters, which also runs a fresh search.
        builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearSelectedFilters));
        builder.AddAttribute(57, "type", "reset");
        builder.AddAttribute(58, "class", "eds-button eds-button--tertiary eds-button--small");
        builder.AddAttribute(59, "aria-label", Languages.General.General.Reset);
        builder.AddContent(60, Languages.General.General.Reset);
        builder.CloseElement();
        builder.AddMarkupContent(61, "\n                        ");
        builder.OpenElement(62, "button");
        builder.AddAttribute(63, "data-at-search");
        builder.AddAttribute(64, "class", "eds-button eds-button--prominent h-8 grow focus:border-steel-60");
        // A submit button inside the EditForm, so clicking it triggers validation and then
        // OnValidSubmit.
        builder.AddAttribute(65, "type", "submit");
        builder.AddAttribute(66, "aria-label", Languages.General.General.Search);
        builder.AddContent(67, Languages.General.General.Search);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderPayments(RenderTreeBuilder builder)
    {
        // Null means no search has succeeded yet, which is different from an empty result.
        if (_payments == null)
        {
            builder.OpenElement(72, "h3");
            builder.AddAttribute(73, "class", "error-message");
            builder.AddContent(74, Languages.Features.Payments.Payments.ErrorRetrievingPaymentDataMessage);
            builder.CloseElement();
            return;
        }

        // An empty result shows a no-data message with a create button that leads to the same
        // route as the grid's own create action.
        if (!_payments.Any())
        {
            builder.OpenElement(75, "h3");
            builder.AddAttribute(76, "class", "no-data-message pt-24 mx-auto text-center bg-[url(/images/magnifying-glass_grey.svg)] bg-no-repeat bg-center text-steel-60");
            builder.AddContent(77, Languages.Features.Payments.Payments.NoPaymentsDataMessage);
            builder.CloseElement();
            builder.AddMarkupContent(78, "\n                ");
            builder.OpenElement(79, "div");
            builder.AddAttribute(80, "class", "flex justify-center");
            builder.OpenElement(81, "button");
            builder.AddAttribute(82, "class", "eds-button flex items-center gap-2");
            builder.AddAttribute(83, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CreatePayment));
            builder.AddMarkupContent(84, "<svg class=\"fill-none stroke-current stroke-1 stroke-brand-accent w-5 h-5\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M14 2H6a2 2 0 0 0-2 2v16a2 2 0 0 0 2 2h12a2 2 0 0 0 2-2V8z\"></path>\n                            <polyline points=\"14 2 14 8 20 8\"></polyline>\n                            <line x1=\"12\" y1=\"18\" x2=\"12\" y2=\"12\"></line>\n                            <line x1=\"9\" y1=\"15\" x2=\"15\" y2=\"15\"></line></svg>\n                        ");
            builder.AddContent(85, Languages.Features.Payments.Payments.CreatePayment);
            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        builder.OpenElement(86, "div");
        builder.AddAttribute(87, "class", "w-full bg-white rounded-xl");
        builder.OpenComponent<Grid<SearchSettlementsPaymentsRequest.Payment>>(88);
        // The grid renders whatever list the last successful search returned.
        builder.AddComponentParameter(89, "Items", _payments);
        builder.AddComponentParameter(90, "TableClass", "eds-table w-[calc(100%+4rem)]");
        builder.AddComponentParameter(91, "Sortable", true);
        builder.AddAttribute(92, "Actions", (RenderFragment)RenderGridActions);
        // 98 follows the 93 to 97 range used by RenderGridActions.
        builder.AddAttribute(98, "Columns", (RenderFragment)RenderPaymentColumns);
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void RenderGridActions(RenderTreeBuilder builder)
    {
        builder.OpenElement(93, "button");
        builder.AddAttribute(94, "class", "eds-button flex items-center gap-2");
        builder.AddAttribute(95, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CreatePayment));
        builder.AddMarkupContent(96, "<svg class=\"fill-none stroke-current stroke-1 stroke-brand-accent w-5 h-5\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M14 2H6a2 2 0 0 0-2 2v16a2 2 0 0 0 2 2h12a2 2 0 0 0 2-2V8z\"></path>\n                                    <polyline points=\"14 2 14 8 20 8\"></polyline>\n                                    <line x1=\"12\" y1=\"18\" x2=\"12\" y2=\"12\"></line>\n                                    <line x1=\"9\" y1=\"15\" x2=\"15\" y2=\"15\"></line></svg>\n                                ");
        builder.AddContent(97, Languages.Features.Payments.Payments.CreatePayment);
        builder.CloseElement();
    }

    private void RenderPaymentColumns(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Column<SearchSettlementsPaymentsRequest.Payment>>(99);
        // The column's field value is the settlement names joined by commas, for example "A,B" for
        // two settlements, while ChildContent controls what the cell shows.
        builder.AddComponentParameter(100, "Field", (Expression<Func<SearchSettlementsPaymentsRequest.Payment, object>>)(
            payment => string.Join(',', payment.Settlements.Select(o => o.Name))));
        builder.AddComponentParameter(101, "Title", Languages.Features.Payments.Payments.SettlementsReferencesHeader);
        builder.AddAttribute(102, "ChildContent", (RenderFragment<SearchSettlementsPaymentsRequest.Payment>)RenderSettlementsCell);
        builder.CloseComponent();
        // The sequence resumes at 127 because RenderSettlementsCell uses 103 to 126.
        builder.AddMarkupContent(127, "\n                            ");

        builder.OpenComponent<Column<SearchSettlementsPaymentsRequest.Payment>>(128);
        builder.AddComponentParameter(129, "Field", (Expression<Func<SearchSettlementsPaymentsRequest.Payment, object>>)(payment => payment.TradingPartnerName));
        builder.AddComponentParameter(130, "Title", Languages.Features.Payments.Payments.TradingPartnerNameColumnHeader);
        builder.CloseComponent();
        builder.AddMarkupContent(131, "\n                            ");

        builder.OpenComponent<Column<SearchSettlementsPaymentsRequest.Payment>>(132);
        builder.AddComponentParameter(133, "Field", (Expression<Func<SearchSettlementsPaymentsRequest.Payment, object>>)(payment => payment.PaymentAmount));
        builder.AddComponentParameter(134, "Title", Languages.Features.Payments.Payments.PaymentAmountColumnHeader);
        builder.CloseComponent();
        builder.AddMarkupContent(135, "\n                            ");

        builder.OpenComponent<Column<SearchSettlementsPaymentsRequest.Payment>>(136);
        builder.AddComponentParameter(137, "Field", (Expression<Func<SearchSettlementsPaymentsRequest.Payment, object>>)(payment => payment.Reference));
        builder.AddComponentParameter(138, "Title", Languages.Features.Payments.Payments.ReferenceColumnHeader);
        builder.CloseComponent();
        builder.AddMarkupContent(139, "\n                            ");

        builder.OpenComponent<Column<SearchSettlementsPaymentsRequest.Payment>>(140);
        builder.AddComponentParameter(141, "Field", (Expression<Func<SearchSettlementsPaymentsRequest.Payment, object>>)(payment => payment.Date));
        builder.AddComponentParameter(142, "Title", Languages.Features.Payments.Payments.DateColumnHeader);
        // Formats dates as abbreviated month, day without a leading zero, comma and four-digit
        // year.
        builder.AddComponentParameter(143, "DateFormat", "MMM d, yyyy");
        builder.CloseComponent();
        builder.AddMarkupContent(144, "\n                            ");

        builder.OpenComponent<Column<SearchSettlementsPaymentsRequest.Payment>>(145);
        // Three-way mapping: null CreatedViaApi gives Unknown, true gives ERP, and false gives
        // Manual.
        builder.AddComponentParameter(146, "Field", (Expression<Func<SearchSettlementsPaymentsRequest.Payment, object>>)(payment =>
            payment.CreatedViaApi == null
                ? Languages.Features.Payments.Payments.Unknown
                : payment.CreatedViaApi.Value
                    ? Languages.Features.Payments.Payments.ERP
                    : Languages.Features.Payments.Payments.Manual));
        builder.AddComponentParameter(147, "Title", Languages.Features.Payments.Payments.PaymentSourceColumnHeader);
        builder.CloseComponent();
        builder.AddMarkupContent(148, "\n                            ");

        builder.OpenComponent<Column<SearchSettlementsPaymentsRequest.Payment>>(149);
        // Field value is the status display name, while ChildContent renders that name as a
        // coloured pill.
        builder.AddComponentParameter(150, "Field", (Expression<Func<SearchSettlementsPaymentsRequest.Payment, object>>)(payment => payment.PaymentStatus.GetDisplayName()));
        builder.AddComponentParameter(151, "Title", Languages.General.General.Status);
        builder.AddAttribute(152, "ChildContent", (RenderFragment<SearchSettlementsPaymentsRequest.Payment>)RenderStatusCell);
        builder.CloseComponent();
    }

    /// <summary>
    /// Returns one fragment per row with three cases by settlement count: none gives an attach
    /// button, one gives a direct link, and two or more give a link to the filtered settlements
    /// listing.
    /// </summary>
    private RenderFragment RenderSettlementsCell(SearchSettlementsPaymentsRequest.Payment payment) => builder =>
    {
        if (payment.Settlements.Count == 0)
        {
            builder.OpenElement(103, "button");
            builder.AddAttribute(104, "class", "text-steel-70 bg-transparent hover:text-steel-90 cursor-pointer");
            builder.OpenElement(105, "span");
            builder.AddAttribute(106, "class", "underline");
            // The lambda captures this row's payment, so each attach button opens the drawer for
            // its own payment.
            builder.AddAttribute(107, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleAttachSettlement(payment)));
            builder.AddContent(108, Languages.Features.Payments.Payments.AttachSettlement);
            builder.CloseElement();
            builder.AddMarkupContent(109, "\n                                        ");
            builder.AddMarkupContent(110, "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"1.5\" stroke=\"currentColor\" class=\"size-6 h-4 inline-block align-middle\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M13.5 6H5.25A2.25 2.25 0 0 0 3 8.25v10.5A2.25 2.25 0 0 0 5.25 21h10.5A2.25 2.25 0 0 0 18 18.75V10.5m-10.5 6L21 3m0 0h-5.25M21 3v5.25\"></path></svg>");
            builder.CloseElement();
            return;
        }

        if (payment.Settlements.Count == 1)
        {
            builder.OpenElement(111, "a");
            // With Count at 1, First picks the only settlement's Id and, below, its name.
            builder.AddAttribute(112, "href", $"/{TenantIdentifier}/settlement/{payment.Settlements.Select(o => o.Id).First()}");
            builder.AddAttribute(113, "class", "text-green-50 hover:text-green-60");
            builder.OpenElement(114, "span");
            builder.AddAttribute(115, "class", "truncate max-w-[30ch] inline_block align-middle");
            builder.AddContent(116, payment.Settlements.Select(o => o.Name).First());
            builder.CloseElement();
            builder.AddMarkupContent(117, "\n                                        ");
            builder.AddMarkupContent(118, "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"1.5\" stroke=\"currentColor\" class=\"size-6 h-4 inline-block align-middle\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M13.19 8.688a4.5 4.5 0 0 1 1.242 7.244l-4.5 4.5a4.5 4.5 0 0 1-6.364-6.364l1.757-1.757m13.35-.622 1.757-1.757a4.5 4.5 0 0 0-6.364-6.364l-4.5 4.5a4.5 4.5 0 0 0 1.242 7.244\"></path></svg>");
            builder.CloseElement();
            return;
        }

        builder.OpenElement(119, "a");
        // With several settlements, the link passes the payment Id as a query value instead of
        // linking to any one settlement.
        builder.AddAttribute(120, "href", $"/{TenantIdentifier}/settlements-listing?paymentId={payment.Id}");
        builder.AddAttribute(121, "class", "text-green-50 hover:text-green-60");
        builder.OpenElement(122, "span");
        builder.AddAttribute(123, "class", "truncate max-w-[30ch] inline_block align-middle");
        // The count fills the localized format string, so three settlements put 3 into
        // XSettlements.
        builder.AddContent(124, string.Format(Languages.Features.Payments.Payments.XSettlements, payment.Settlements.Count));
        builder.CloseElement();
        builder.AddMarkupContent(125, "\n                                        ");
        builder.AddMarkupContent(126, "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"1.5\" stroke=\"currentColor\" class=\"size-6 h-4 inline-block align-middle\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M13.19 8.688a4.5 4.5 0 0 1 1.242 7.244l-4.5 4.5a4.5 4.5 0 0 1-6.364-6.364l1.757-1.757m13.35-.622 1.757-1.757a4.5 4.5 0 0 0-6.364-6.364l-4.5 4.5a4.5 4.5 0 0 0 1.242 7.244\"></path></svg>");
        builder.CloseElement();
    };

    private RenderFragment RenderStatusCell(SearchSettlementsPaymentsRequest.Payment payment) => builder =>
    {
        builder.OpenElement(153, "span");
        builder.AddAttribute(154, "class", "block mt-1");
        builder.OpenComponent<InformationPill>(155);
        builder.AddComponentParameter(156, "Text", payment.PaymentStatus.GetDisplayName());
        builder.AddComponentParameter(157, "TextSingular", payment.PaymentStatus.GetDisplayName());
        // The same colour class from PaymentStatusColourHelper is used for both the number and
        // pill backgrounds.
        builder.AddComponentParameter(158, "NumberBackgroundColourClass", PaymentStatusColourHelper.GetPaymentStatusPillColour(payment.PaymentStatus));
        builder.AddComponentParameter(159, "PillBackgroundColourClass", PaymentStatusColourHelper.GetPaymentStatusPillColour(payment.PaymentStatus));
        builder.AddComponentParameter(160, "UseWhiteText", false);
        builder.AddComponentParameter(161, "TextSize", "text-sm");
        builder.CloseComponent();
        builder.CloseElement();
    };

    private void RenderAttachClaimBody(RenderTreeBuilder builder)
    {
        // Empty body until HandleAttachSettlement has set both fields, and again after
        // HandleCloseAttachClaim clears them.
        if (_selectedPayment == null || _settlementsForSelectedPayment == null)
        {
            return;
        }

        builder.OpenElement(165, "h2");
        builder.AddAttribute(166, "class", "mb-5");
        builder.AddContent(167, Languages.Features.Payments.Payments.AttachClaim);
        builder.CloseElement();
        builder.AddMarkupContent(168, "\n                ");
        builder.OpenElement(169, "p");
        builder.AddAttribute(170, "class", "mb-5");
        builder.AddContent(171, string.Format(Languages.Features.Payments.Payments.AllocationAvailable,
            _selectedPayment.CurrencySymbol, _selectedPayment.PaymentAmount.ToString("F2")));
        builder.CloseElement();
        builder.AddMarkupContent(172, "\n                ");

        builder.OpenComponent<Listing<GetAllocatableSettlementsForPaymentRequest.SettlementForPaymentAllocation>>(173);
        builder.AddComponentParameter(174, "Items", _settlementsForSelectedPayment);
        builder.AddComponentParameter(175, "TableClass", "eds-table w-[calc(100%+4rem)]");
        builder.AddComponentParameter(176, "Sortable", true);
        builder.AddComponentParameter(177, "NoItemsText", Languages.Features.Payments.Payments.NoAllocatableSettlementsFound);
        // SingleSelectRow is paired with AttachPaymentToSettlement, whose SingleOrDefault expects
        // no more than one selected settlement.
        builder.AddComponentParameter(178, "SingleSelectRow", true);
        builder.AddComponentParameter(179, "SelectedItems", _selectedSettlementForAllocation);
        // The handler replaces the list reference with the listing's new selection instead of
        // changing the old list.
        builder.AddComponentParameter(180, "SelectedItemsChanged",
            EventCallback.Factory.Create<List<GetAllocatableSettlementsForPaymentRequest.SettlementForPaymentAllocation>>(this,
                value => _selectedSettlementForAllocation = value));
        builder.AddAttribute(181, "Columns", (RenderFragment)RenderAllocatableSettlementColumns);
        builder.CloseComponent();
    }

    private void RenderAllocatableSettlementColumns(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ListingColumn<GetAllocatableSettlementsForPaymentRequest.SettlementForPaymentAllocation>>(182);
        // The four columns show name, value, start date and end date for each allocatable
        // settlement.
        builder.AddComponentParameter(183, "Field", (Expression<Func<GetAllocatableSettlementsForPaymentRequest.SettlementForPaymentAllocation, object>>)(c => c.Name));
        builder.AddComponentParameter(184, "Title", Languages.General.General.Claim);
        builder.CloseComponent();
        builder.AddMarkupContent(185, "\n                        ");

        builder.OpenComponent<ListingColumn<GetAllocatableSettlementsForPaymentRequest.SettlementForPaymentAllocation>>(186);
        builder.AddComponentParameter(187, "Field", (Expression<Func<GetAllocatableSettlementsForPaymentRequest.SettlementForPaymentAllocation, object>>)(c => c.Value));
        builder.AddComponentParameter(188, "Title", Languages.General.General.Value);
        builder.CloseComponent();
        builder.AddMarkupContent(189, "\n                        ");

        builder.OpenComponent<ListingColumn<GetAllocatableSettlementsForPaymentRequest.SettlementForPaymentAllocation>>(190);
        builder.AddComponentParameter(191, "Field", (Expression<Func<GetAllocatableSettlementsForPaymentRequest.SettlementForPaymentAllocation, object>>)(c => c.StartDate));
        builder.AddComponentParameter(192, "Title", Languages.General.General.StartDate);
        builder.AddComponentParameter(193, "DateFormat", "MMM d, yyyy");
        builder.CloseComponent();
        builder.AddMarkupContent(194, "\n                        ");

        builder.OpenComponent<ListingColumn<GetAllocatableSettlementsForPaymentRequest.SettlementForPaymentAllocation>>(195);
        builder.AddComponentParameter(196, "Field", (Expression<Func<GetAllocatableSettlementsForPaymentRequest.SettlementForPaymentAllocation, object>>)(c => c.EndDate));
        builder.AddComponentParameter(197, "Title", Languages.General.General.EndDate);
        builder.AddComponentParameter(198, "DateFormat", "MMM d, yyyy");
        builder.CloseComponent();
    }

    private void RenderAttachClaimControls(RenderTreeBuilder builder)
    {
        builder.OpenElement(200, "button");
        builder.AddAttribute(201, "class", "eds-button ml-4");
        // Cancel closes the drawer and clears the allocation state without sending anything.
        builder.AddAttribute(202, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleCloseAttachClaim));
        builder.AddContent(203, Languages.General.General.Cancel);
        builder.CloseElement();
        builder.AddMarkupContent(204, "\n                ");
        builder.OpenElement(205, "button");
        builder.AddAttribute(206, "class", "eds-button eds-button--prominent ml-4");
        // Save is disabled until one settlement is selected; AttachPaymentToSettlement also
        // returns early on an empty selection.
        builder.AddAttribute(207, "disabled", !_selectedSettlementForAllocation.Any());
        builder.AddAttribute(208, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AttachPaymentToSettlement));
        builder.AddContent(209, Languages.General.General.Save);
        builder.CloseElement();
    }
}
