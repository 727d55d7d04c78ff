/*
 * Backs a Blazor page that lists claim payments, filters them, and lets the user attach a payment
 * to a claim or create a new one in drawers. OnParametersSetAsync checks feature flags, the active
 * tenant and write permission, then loads status labels and runs the first search. The filter
 * handlers all change one shared _searchPaymentRequest, and SearchPayments sends it through
 * MediatR and stores the results in _payments. Both drawers share _claimsForSelectedPayment and
 * _selectedClaimForAllocation, and their close handlers reset that state after an action succeeds.
 */
using ClaimsManagement.Client.Features.Payments.PaymentsListing.Helpers;
using ClaimsManagement.Client.Features.Permissions;
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Client.Features.Shared.PartnerPicker;
using ClaimsManagement.Client.Helpers;
using ClaimsManagement.Client.Infrastructure.FeatureFlags;
using ClaimsManagement.Client.Infrastructure.Toast;
using ClaimsManagement.Client.State;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Payments.PaymentsListing.Claims;
using ClaimsManagement.Shared.Features.Payments.PaymentsListing.Claims.ClaimPaymentAllocation;
using ClaimsManagement.Shared.Features.Payments.PaymentsListing.Claims.CreatePayment;
using ClaimsManagement.Shared.Features.Shared;
using ClaimsManagement.Shared.Infrastructure.FeatureFlags;
using Enable.Design.Drawer;
using Enable.Design.Filters;
using Enable.EnumDisplayName;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using BreadcrumbsList = ClaimsManagement.Languages.General.Breadcrumbs;
using Currency = ClaimsManagement.Shared.Features.Shared.GetCurrenciesRequest.Currency;
using GeneralList = ClaimsManagement.Languages.General.General;
using PaymentsList = ClaimsManagement.Languages.Features.Payments.Payments;

namespace ClaimsManagement.Client.Features.Payments.PaymentsListing.Claims;

[Authorize]
public partial class ClaimsPaymentsListingPage : ComponentBase
{
    /// <summary>
    /// Maps each PaymentStatus key to its display name for the status filter, and is refilled each
    /// time GetStatuses runs.
    /// </summary>
    private readonly Dictionary<string, string> _statuses = new();
    /// <summary>
    /// One request object is reused across searches, so filter values stay set until a handler
    /// changes them or ClearSelectedFilters resets them.
    /// </summary>
    private readonly SearchClaimsPaymentsRequest _searchPaymentRequest = new();

    [Inject] private IFeatureFlagService? FeatureFlagService { get; set; }
    [Inject] private IPermissionsService? PermissionsService { get; set; }
    [Inject] private IMediator? Mediator { get; set; }
    private PartnerPickerFilter? _partnerPickerFilter;
    [Inject] private EnableToastService? ToastService { get; set; }

    private SingleSelectFilter? _statusSelector;
    /// <summary>
    /// Holds the status id parsed from the filter record, and is cast to PaymentStatus only when
    /// SearchPayments runs.
    /// </summary>
    private int? SelectedStatus { get; set; }
    [Inject] private NavigationManager? NavManager { get; set; }
    [Inject] private BreadcrumbsState? BreadcrumbsState { get; set; }
    [CascadingParameter] TenantSettingMapping? ActiveTenant { get; set; }
    [Parameter] public string? TenantIdentifier { get; set; }

    private bool _paymentsEnabled;
    private bool _createPaymentMenuEnabled;
    /// <summary>
    /// Holds the tenant Id seen on the first parameter set, so a later tenant change can be
    /// detected.
    /// </summary>
    private Guid? _cachedTenantKey;

    private bool IsInitiallyLoading { get; set; } = true;
    private bool _isLoading;
    private ICollection<SearchClaimsPaymentsRequest.Payment>? _payments;
    private SearchClaimsPaymentsRequest.Payment? _selectedPayment;
    private ICollection<ClaimForPaymentAllocation> _claimsForSelectedPayment = new List<ClaimForPaymentAllocation>();
    private List<ClaimForPaymentAllocation> _selectedClaimForAllocation = new();
    private NewClaimPayment _newPayment = new();

    private Drawer? CreatePaymentDrawer { get; set; }
    private Drawer? AttachClaimDrawer { get; set; }
    private Currency[] _currencies = Array.Empty<Currency>();

    protected override async Task OnParametersSetAsync()
    {
        // Both flags are read again on every parameter set, not just on first render.
        _paymentsEnabled = await FeatureFlagService!.IsEnabled(FeatureFlagNames.ClaimsPayments);
        _createPaymentMenuEnabled = await FeatureFlagService!.IsEnabled(FeatureFlagNames.CreatePaymentMenu);

        if (!_paymentsEnabled)
        {
            NavigateToHomePage();
        }

        BreadcrumbsState!.SetCurrentPage(BreadcrumbsList.Payments, BreadcrumbsList.Claims);

        if (ActiveTenant is not null)
        {
            // ??= stores only the first tenant Id; for example, with tenant A cached, a later
            // parameter set for tenant B navigates home and returns before any loading.
            _cachedTenantKey ??= ActiveTenant.Id;
            if (_cachedTenantKey != ActiveTenant.Id)
            {
                NavigateToHomePage();
                return;
            }

            // Permissions are checked before statuses and payments are loaded.
            await GetPermissions();
            GetStatuses();
            await SearchPayments();
        }
    }

    private async Task GetPermissions()
    {
        _isLoading = true;

        // Users without claims write permission are sent to the tenant home page.
        var claimsPermission = (await PermissionsService!.GetPermissionsForTenant(ActiveTenant!)).HasClaimsWritePermission;
        if (!claimsPermission)
        {
            NavigateToHomePage();
        }

        _isLoading = false;
    }

    private void GetStatuses()
    {
        foreach (var status in EnumHelpers.GetAsDictionary<PaymentStatus>())
        {
            // Dictionary.Add throws on a duplicate key, so an existing entry is removed first and
            // repeat calls overwrite it instead of failing.
            if (_statuses.ContainsKey(status.Key))
            {
                _statuses.Remove(status.Key);
            }

            _statuses.Add(status.Key, status.Value.GetDisplayName());
        }
    }

    private void HandlePartnersCleared()
    {
        _searchPaymentRequest.PartnerIds!.Clear();
    }

    private void HandleSinglePartnerSelected(Guid selectedPartner)
    {
        // Appends without a duplicate check, so picking the same partner twice adds the id twice.
        _searchPaymentRequest.PartnerIds!.Add(selectedPartner);
    }

    private void HandleMultiplePartnerSelected(Guid[] selectedPartners)
    {
        // The whole partner list is replaced by the new multi-selection.
        _searchPaymentRequest.PartnerIds!.Clear();

        _searchPaymentRequest.PartnerIds!.AddRange(selectedPartners);
    }

    private void HandleInitialPartnerSelection(Guid? selectedPartner)
    {
        if (selectedPartner is not null)
        {
            _searchPaymentRequest.PartnerIds!.Add((Guid)selectedPartner);
        }
    }

    private async Task HandleAttachClaim(SearchClaimsPaymentsRequest.Payment payment)
    {
        _selectedPayment = payment;

        // Loads the claims that this payment can be allocated to; the drawer opens only on
        // success, and _selectedPayment stays set on failure.
        var claims = await Mediator!.Send(new GetAllocatableClaimsForPaymentRequest(payment.Id));

        if (claims.IsSuccess)
        {
            _claimsForSelectedPayment = claims.Payload;
        
            await AttachClaimDrawer!.Open();
        }
        else
        {
            ToastService!.RaiseError(PaymentsList.ErrorRetrievingClaimsForPayment);
        }
    }

    private async Task AttachPaymentToClaim()
    {
        // SingleOrDefault gives null when nothing is selected, so nothing happens, and it throws
        // if more than one claim is selected.
        var selectedClaim = _selectedClaimForAllocation.SingleOrDefault();
        if (selectedClaim is null)
        {
            return;
        }

        var request = new AllocatePaymentToClaimRequest(_selectedPayment!.Id, selectedClaim.Id);
        
        var result = await Mediator!.Send(request);

        if (result.IsSuccess)
        {
            ToastService!.RaiseSuccess(string.Format(PaymentsList.ClaimPaymentAllocatedMessage, _selectedPayment!.Reference, selectedClaim.Name));
            
            // The list is refreshed before closing, because closing clears the selected payment
            // and claim.
            await SearchPayments();
            await HandleCloseAttachClaim();
        }
        else
        {
            ToastService!.RaiseError(PaymentsList.ErrorAttachingPaymentToClaimMessage);
        }
    }

    private async Task CreateNewPayment()
    {
        // Copies the ids of the selected claims into the payment; with no selection the array is
        // empty.
        _newPayment.AllocatedClaimIds = _selectedClaimForAllocation.Select(c => c.Id).ToArray();

        var request = new CreateClaimPaymentRequest(_newPayment);
        
        var result = await Mediator!.Send(request);

        if (result.IsSuccess)
        {
            ToastService!.RaiseSuccess(String.Format(PaymentsList.PaymentCreatedMessage, _newPayment.PaymentReference));

            await SearchPayments();
            await HandleCloseCreatePayment();
        }
        else
        {
            ToastService!.RaiseError(PaymentsList.ErrorCreatingPaymentMessage);
        }
    }

    private async Task ClearSelectedFilters()
    {
        _searchPaymentRequest.SearchString = null;
        _searchPaymentRequest.PartnerIds!.Clear();
        _searchPaymentRequest.Status = null;
        SelectedStatus = null;
        _searchPaymentRequest.StartDate = null;
        _searchPaymentRequest.EndDate = null;

        // The filter components are reset as well, so the UI matches the cleared request.
        await _partnerPickerFilter!.Reset();
        await _statusSelector!.Reset();

        await SearchPayments();
    }

    private void HandleStatusSelected(SingleSelectFilter.FilterRecord? status)
    {
        // The filter record's Id is parsed as an int, and int.Parse throws if it is not numeric.
        SelectedStatus = status is null ? null : int.Parse(status.Id);
    }

    private async Task SearchPayments()
    {
        _isLoading = true;

        // Converts the stored int to the enum; for example, 2 becomes (PaymentStatus)2.
        _searchPaymentRequest.Status = SelectedStatus is null ? null : (PaymentStatus?)SelectedStatus;

        var result = await Mediator!.Send(_searchPaymentRequest);

        if (result.IsSuccess)
        {
            _payments = result.Payload;
        }
        else
        {
            var errorMessage = PaymentsList.ErrorRetrievingPaymentDataMessage;
            ToastService!.RaiseError(errorMessage);
        }

        // Loading flags are cleared on failure too; _payments then keeps its earlier value, which
        // is null if the first search fails.
        IsInitiallyLoading = false;
        _isLoading = false;
    }

    private async Task HandleCloseAttachClaim()
    {
        // Closes the drawer first, then clears the shared allocation state so the next drawer
        // opens empty.
        await AttachClaimDrawer!.Close();

        _selectedPayment = null;
        _claimsForSelectedPayment = new List<ClaimForPaymentAllocation>();
        _selectedClaimForAllocation.Clear();
    }

    private async Task HandleCloseCreatePayment()
    {
        await CreatePaymentDrawer!.Close();

        // A fresh NewClaimPayment makes sure the next create drawer does not show old values.
        _newPayment = new NewClaimPayment();
        _claimsForSelectedPayment = new List<ClaimForPaymentAllocation>();
        _selectedClaimForAllocation.Clear();
    }

    private void NavigateToHomePage()
    {
        // forceLoad and replace are false, so navigation stays client-side and adds a history
        // entry.
        NavManager!.NavigateTo($"/{TenantIdentifier}", false, false);
    }

    private void NavigateToCreatePage()
    {
        NavManager!.NavigateTo($"/{TenantIdentifier}/add-claim-payment", false, false);
    }

    private async Task UpdateAllocatableClaimsForNewPayment()
    {
        // Allocatable claims depend on the chosen trading partner and currency, and the result
        // replaces the shared claim list.
        var result = await Mediator!.Send(new GetAllocatableClaimsForNewPaymentRequest(
            _newPayment.TradingPartnerId,
            _newPayment.CurrencyCode));

        // Match runs the first lambda with the payload on success and the second on failure.
        result.Match(
            claims =>
            {
                _claimsForSelectedPayment = claims;
            },
            () => ToastService!.RaiseError(PaymentsList.ErrorRetrievingClaimsForPayment)
        );
    }

    private async Task OpenCreatePaymentDrawer()
    {
        // When the drawer flag is off, creation moves to a separate page instead.
        if (!_createPaymentMenuEnabled)
        {
            NavigateToCreatePage();
            return;
        }

        var result = await Mediator!.Send(new GetCurrenciesRequest());

        await result.AsyncMatch(
            async currencies =>
            {
                _currencies = currencies;

                // First() throws if no currencies come back; otherwise the first currency and
                // today's date become the defaults.
                _newPayment.CurrencyCode = _currencies.First().Code;
                _newPayment.DateReceived = DateOnly.FromDateTime(DateTime.Today);
                // Claims are loaded before the drawer opens, so its list is filled on first
                // display.
                await UpdateAllocatableClaimsForNewPayment();
                await CreatePaymentDrawer!.Open();
            },
            () =>
            {
                ToastService!.RaiseError(PaymentsList.ErrorRetrievingCurrenciesMessage);
                return Task.CompletedTask;
            }
        );
    }

    private async Task OnTradingPartnerChange(Guid partnerId)
    {
        // A new partner changes which claims can be allocated, so the list is loaded again.
        _newPayment.TradingPartnerId = partnerId;
        await UpdateAllocatableClaimsForNewPayment();
    }

    private void OnTradingPartnerCleared()
    {
        // Guid.Empty marks the partner as unset; the claim list is not reloaded here.
        _newPayment.TradingPartnerId = Guid.Empty;
    }
}
