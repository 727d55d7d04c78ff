/*
 * Shows a tenant's claim agreements in a searchable list, with filters for partner, currency,
 * agreement type, category, schedule status and scheduler failure reasons, and bulk actions to
 * categorize, schedule or reschedule the selected agreements. Initialization reads four feature
 * flags, sets up tenant data when a tenant is already present and copies supported query
 * parameters into the filter state. The first parameter pass after that records the tenant key and
 * runs the first search. Most filter handlers only update _searchClaimAgreementsRequest or the
 * Selected properties, while mode selection and clearing also start a search. SearchAgreements
 * copies that state into a new request sent through MediatR, and the flags, the user type and the
 * tenant's auto-scheduling setting decide which listing modes stay in _modes and which filters
 * reach that request.
 */
using Blazored.Toast.Services;
using ClaimsManagement.Client.Extensions;
using ClaimsManagement.Client.Features.AgreementsListing.Shared;
using ClaimsManagement.Client.Features.Permissions;
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Client.Helpers;
using ClaimsManagement.Client.Infrastructure.FeatureFlags;
using ClaimsManagement.Client.Infrastructure.Toast;
using ClaimsManagement.Client.Features.Shared.PartnerPicker;
using ClaimsManagement.Client.State;
using ClaimsManagement.Languages.Features.AgreementsListing;
using ClaimsManagement.Languages.General;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.AgreementsListing.Claims;
using ClaimsManagement.Shared.Features.AgreementsListing.Shared;
using ClaimsManagement.Shared.Features.Permissions;
using ClaimsManagement.Shared.Features.Shared;
using ClaimsManagement.Shared.Infrastructure.FeatureFlags;
using Enable.Design.Filters;
using Enable.EnumDisplayName;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using System.Web;
using Agreement = ClaimsManagement.Shared.Features.AgreementsListing.Shared.Agreement;

namespace ClaimsManagement.Client.Features.AgreementsListing.Claims
{
    using AgreementsListing = ClaimsManagement.Languages.Features.AgreementsListing.AgreementsListing;

    [Authorize]
    [Route("/{TenantIdentifier}/claim-agreements-listing")]
    public partial class ClaimAgreementsListingPage
    {
        /// <summary>
        /// Holds filter choices between searches; SearchAgreements copies its values into a new
        /// request, with the flag checks applied, instead of sending this one.
        /// </summary>
        private SearchClaimAgreementsRequest _searchClaimAgreementsRequest = new();
        /// <summary>
        /// Failure reasons picked in the error-state filter; they are sent only in SchedulingErrors
        /// mode, for admins, with rescheduling enabled.
        /// </summary>
        private readonly List<AutoSchedulerFailedReason> _requestAutoSchedulerFailedReasons = [];
        private CategorizeAgreementsModal _categorizeModal = default!;
        private PartnerPickerFilter _partnerPickerFilter = default!;
        private SingleSelectFilter _currencySelector = default!;
        private SingleSelectFilter _agreementTypeSelector = default!;
        private SingleSelectFilter _modeSelector = default!;
        private MultiSelectFilter? _categorySelector;
        /// <summary>
        /// Checked for null in TryResetErrorStateSelector before it is reset.
        /// </summary>
        private MultiSelectFilter? _errorStateSelector;
        private SingleSelectFilter? _scheduleStatusSelector = default!;
        /// <summary>
        /// Null until the first successful search; a failed search keeps the previous results.
        /// </summary>
        private ICollection<Agreement>? _agreements;
        /// <summary>
        /// Cleared at the start of every search, so a selection never carries over to a new result
        /// set.
        /// </summary>
        private List<Agreement> _selectedAgreements = [];

        private SingleSelectFilter.FilterRecord[] _currencies = [];
        private SingleSelectFilter.FilterRecord? _initiallySelectedCurrencyCode;
        private SingleSelectFilter.FilterRecord? _initiallySelectedAgreementType;
        private SingleSelectFilter.FilterRecord? _initiallySelectedScheduledStatus;

        private UserType? _userType;
        /// <summary>
        /// Listing modes keyed by each enum value's integer as text, which is why removals below
        /// use ((int)mode).ToString(); nothing in this class adds a removed mode back.
        /// </summary>
        private readonly Dictionary<string, AgreementListingMode> _modes = EnumHelpers.GetAsDictionary<AgreementListingMode>();

        /// <summary>
        /// First tenant id seen by OnParametersSetAsync; a later, different id sends the user home
        /// instead of reloading the page.
        /// </summary>
        private Guid? _cachedTenantKey;

        [CascadingParameter]
        private TenantSettingMapping? ActiveTenant { get; set; }

        [Parameter]
        public string? TenantIdentifier { get; set; }

        [Inject]
        private IPermissionsService PermissionsService { get; set; } = default!;

        [Inject]
        private BreadcrumbsState BreadcrumbsState { get; set; } = default!;

        [Inject]
        private EnableToastService ToastService { get; set; } = default!;

        [Inject]
        private IFeatureFlagService FeatureFlagService { get; set; } = default!;

        [Inject]
        private NavigationManager NavManager { get; set; } = default!;

        [Inject]
        private IMediator Mediator { get; set; } = default!;

        /// <summary>
        /// Stays true until OnInitializedAsync finishes, which keeps OnParametersSetAsync from
        /// acting on a half-initialized page.
        /// </summary>
        public bool IsInitiallyLoading { get; set; } = true;

        private MultiSelectFilter.FilterRecord[] _categories = [];

        private Guid? _initiallySelectedTradingPartnerId;

        /// <summary>
        /// Makes SearchAgreements return at once while another search is still awaiting its result.
        /// </summary>
        private bool _isSearching;
        private bool _isCategorizing;
        private bool _isRescheduling;
        private bool _isScheduling;
        private bool _categoriesFlag;
        private bool _canRescheduleAgreements;
        private bool _canScheduleAgreements;
        private bool _updatingCategoryUpdatesClaimsFlag;
        private bool TenantHasAutoScheduling => ActiveTenant is not null && ActiveTenant.EnableAutoScheduling;
        private string? SelectedCurrency { get; set; }
        private AgreementListingMode? SelectedMode { get; set; }
        private AgreementType? SelectedAgreementType { get; set; }
        /// <summary>
        /// Platform admins and tenant admins both count as admins for modes and scheduling filters.
        /// </summary>
        private bool UserTypeIsAdmin => _userType is UserType.PlatformAdmin or UserType.TenantAdmin;
        private bool UserTypeIsTenantAdmin => _userType is UserType.TenantAdmin;

        /// <summary>
        /// Each enum value becomes a record whose Id is its integer as text, so value 2 gives Id
        /// "2"; the handlers turn the Id back with Int32.Parse.
        /// </summary>
        private readonly MultiSelectFilter.FilterRecord[] _errorStates = [.. Enum.GetValues(typeof(AutoSchedulerFailedReason))
            .Cast<AutoSchedulerFailedReason>().Select(o => new MultiSelectFilter.FilterRecord(((int)o).ToString(), o.GetDisplayName()))];

        private readonly SingleSelectFilter.FilterRecord[] _agreementTypes = [.. Enum.GetValues(typeof(AgreementType))
            .Cast<AgreementType>().Select(o => new SingleSelectFilter.FilterRecord(((int)o).ToString(), o.GetDisplayName()))];

        private readonly SingleSelectFilter.FilterRecord[] _agreementAutoSchedulerStatus = [.. Enum.GetValues(typeof(AgreementAutoSchedulerStatus))
            .Cast<AgreementAutoSchedulerStatus>().Select(o => new SingleSelectFilter.FilterRecord(((int)o).ToString(), o.GetDisplayName()))];

        /// <summary>
        /// Rescheduling needs between 1 and 15 selected agreements: with 0 or 16 selected, the
        /// button is disabled.
        /// </summary>
        private bool RescheduleButtonDisabled => _selectedAgreements.Count is 0 or > 15;

        private string RescheduleButtonLabel => _isRescheduling
            ? AgreementsListing.Rescheduling : AgreementsListing.Reschedule;

        /// <summary>
        /// The 100-agreement cap applies only to tenant admins: with 150 selected, a tenant admin
        /// is blocked but a platform admin is not.
        /// </summary>
        private bool ScheduleButtonDisabled => _selectedAgreements.Count is 0 || (UserTypeIsTenantAdmin && _selectedAgreements.Count > 100);

        private string ScheduleButtonLabel => _isScheduling
            ? AgreementsListing.Scheduling : AgreementsListing.Schedule;

        private string CategorizeButtonLabel => _isCategorizing
            ? AgreementsListing.Categorizing : AgreementsListing.Categorize;

        protected override async Task OnInitializedAsync()
        {
            // The four flag lookups start together and are awaited as one, so they overlap instead
            // of running one after another.
            var categoriesTask = FeatureFlagService.IsEnabled(FeatureFlagNames.Categories);
            var rescheduleAgreementsTask = FeatureFlagService.IsEnabled(FeatureFlagNames.ReschedulingAgreements);
            var scheduleAgreementsTask = FeatureFlagService.IsEnabled(FeatureFlagNames.ScheduleAgreements);
            var updatingCategoryUpdatesClaimsTask = FeatureFlagService.IsEnabled(FeatureFlagNames.UpdatingCategoryUpdatesClaims);

            await Task.WhenAll(categoriesTask, rescheduleAgreementsTask, scheduleAgreementsTask, updatingCategoryUpdatesClaimsTask);

            _categoriesFlag = categoriesTask.Result;
            _canRescheduleAgreements = rescheduleAgreementsTask.Result;
            _canScheduleAgreements = scheduleAgreementsTask.Result;
            _updatingCategoryUpdatesClaimsFlag = updatingCategoryUpdatesClaimsTask.Result;

            // Without the categories flag, the Categorize mode is dropped before tenant setup
            // removes any scheduling modes.
            if (!_categoriesFlag)
            {
                _modes.Remove(((int)AgreementListingMode.Categorize).ToString());
            }

            // If no tenant has cascaded in yet, setup is left to OnParametersSetAsync, which runs
            // it while _userType is still null.
            if (ActiveTenant is not null)
            {
                await SetupDataRelatedToTenant();
            }

            // Query values are applied before loading ends, so they are already in the filter
            // state when the first search runs from OnParametersSetAsync.
            HandleQueryParameters();

            IsInitiallyLoading = false;
        }
        
        protected override async Task OnParametersSetAsync()
        {
            // A tenant cascading in while initialization still reads the flags and the query waits
            // for the call that follows it: the flags decide which modes tenant setup removes, for
            // good, and the query the first search.
            if (ActiveTenant is null || IsInitiallyLoading) return;

            // _userType stays null until SetupDataRelatedToTenant has run, so a null value marks a
            // tenant that arrived after initialization.
            var requestingRolesForFirstTime = _userType is null;

            if (requestingRolesForFirstTime)
            {
                await SetupDataRelatedToTenant();
            }

            // On the first pass with tenant X, the cache is null, so changed is true; ??= stores
            // X, the check passes, and HandleTenantKeyChange does the first load. On a later pass
            // with tenant Y, changed is true but the cache stays X, so the user is sent home.
            var tenantKeyChanged = _cachedTenantKey != ActiveTenant.Id;

            _cachedTenantKey ??= ActiveTenant.Id;

            if (_cachedTenantKey != ActiveTenant.Id)
            {
                NavigateToHomePage();
                return;
            }

            BreadcrumbsState.SetCurrentPage(Breadcrumbs.Agreements, Breadcrumbs.Claims);

            if (tenantKeyChanged)
            {
                await HandleTenantKeyChange();
            }

            // Runs on every parameter pass; removing a key that is already gone does nothing, so
            // repeated calls are harmless.
            HandleVisibleModes();

            IsInitiallyLoading = false;
        }

        /// <summary>
        /// Loads the user's permissions for the active tenant, redirects users who may not see
        /// claims, drops the scheduling modes that the flags, tenant or user type don't allow, then
        /// loads currencies. It needs ActiveTenant set and the flags already read, because the mode
        /// checks use both.
        /// </summary>
        private async Task SetupDataRelatedToTenant()
        {
            var permissionsForTenant = await PermissionsService.GetPermissionsForTenant(ActiveTenant!);

            _userType = permissionsForTenant.UserType;

            // Collaborators and users with no claims permissions are sent home; _userType is
            // still stored before the redirect.
            if (permissionsForTenant.UserType == UserType.Collaborator ||
                !permissionsForTenant.HasAnyClaimsPermissions)
            {
                NavigateToHomePage();
                return;
            }

            // SchedulingErrors needs the rescheduling flag, tenant auto-scheduling and an admin
            // user; if any one is missing, the mode is removed.
            if (_canRescheduleAgreements is false || TenantHasAutoScheduling is false || UserTypeIsAdmin is false)
            {
                _modes.Remove(((int)AgreementListingMode.SchedulingErrors).ToString());
            }

            if (_canScheduleAgreements is false || TenantHasAutoScheduling is false || UserTypeIsAdmin is false)
            {
                _modes.Remove(((int)AgreementListingMode.Schedule).ToString());
            }

            await LoadCurrencies();
        }

        /// <summary>
        /// Fills _categories with categories matching search. When search is empty or is part of
        /// the Uncategorized label, an Uncategorized entry goes first: "unc" matches the label
        /// case-insensitively and keeps the entry, while "food" leaves it out. On failure it shows
        /// an error toast and keeps the old list.
        /// </summary>
        private async Task SearchForCategories(string? search)
        {
            var result = await Mediator.Send(new GetCategoriesRequest(search));

            if (result is { IsSuccess: true, Payload: not null })
            {
                var data = result.Payload.Select(r => new MultiSelectFilter.FilterRecord(r.Id.ToString(), r.Name)).ToArray();

                if (string.IsNullOrEmpty(search) ||
                    ClaimsManagement.Languages.Features.AgreementsListing.AgreementsListing.Uncategorized.Contains(search, StringComparison.InvariantCultureIgnoreCase))
                {
                    var d = data.ToList();

                    d.Insert(0,
                        new MultiSelectFilter.FilterRecord(Guid.Empty.ToString(), ClaimsManagement.Languages.Features.AgreementsListing.AgreementsListing.Uncategorized));

                    _categories = d.ToArray();
                }
                else
                {
                    _categories = data;
                }
            }
            else
            {
                ToastService.RaiseError(AgreementsListing.ErrorRetrievingCategoriesDataMessage);
            }
        }

        /// <summary>
        /// Builds records whose Id and Name are both the currency code, sorted by code; a failed
        /// result or a null payload leaves the previous list in place, with no toast.
        /// </summary>
        private async Task LoadCurrencies()
        {
            var result = await Mediator.Send(new GetCurrenciesRequest());

            if (result is { IsSuccess: true, Payload: not null })
            {
                _currencies = result.Payload.Select(o => new SingleSelectFilter.FilterRecord(o.Code, o.Code))
                    .OrderBy(o => o.Id).ToArray();
            }
        }

        private void NavigateToHomePage()
        {
            NavManager.NavigateTo($"/{TenantIdentifier}");
        }

        /// <summary>
        /// Only stored here; the value reaches the request at the next search.
        /// </summary>
        private void HandleCurrencySelected(SingleSelectFilter.FilterRecord currency)
        {
            SelectedCurrency = currency?.Name;
        }

        /// <summary>
        /// The mode Id is the enum's integer as text. The auto-scheduler filters are cleared first
        /// when rescheduling and auto-scheduling both apply, then a search runs at once.
        /// </summary>
        private async Task HandleModeSelected(SingleSelectFilter.FilterRecord mode)
        {
            SelectedMode = mode is not null ? (AgreementListingMode)Int32.Parse(mode.Id) : null;

            if (_canRescheduleAgreements is true && TenantHasAutoScheduling is true)
            {
                await ClearAutoSchedulerRelatedFilters();
            }

            await SearchAgreements();
        }

        private void HandleAgreementTypeSelected(SingleSelectFilter.FilterRecord? agreementType)
        {
            SelectedAgreementType = agreementType is null ? null : (AgreementType)Int32.Parse(agreementType.Id);
        }

        private void HandlePartnersCleared()
        {
            _searchClaimAgreementsRequest.PartnerIds.Clear();
        }

        /// <summary>
        /// Adds to the existing partner ids without clearing them first.
        /// </summary>
        private void HandleSinglePartnerSelected(Guid selectedPartner)
        {
            _searchClaimAgreementsRequest.PartnerIds.Add(selectedPartner);
        }

        /// <summary>
        /// Replaces the whole partner list, so the request matches the picker's full selection.
        /// </summary>
        private void HandleMultiplePartnerSelected(Guid[] selectedPartners)
        {
            _searchClaimAgreementsRequest.PartnerIds.Clear();
            _searchClaimAgreementsRequest.PartnerIds.AddRange(selectedPartners);
        }

        /// <summary>
        /// Categories are sent by name, not by Id; SearchAgreements rewrites the Uncategorized
        /// label before sending.
        /// </summary>
        private void HandleCategoriesSelected(MultiSelectFilter.FilterRecord[] items)
        {
            _searchClaimAgreementsRequest.Categories.Clear();
            _searchClaimAgreementsRequest.Categories.AddRange(
                [.. items.Select(i => i.Name)]);
        }

        private void HandleErrorStateSelected(MultiSelectFilter.FilterRecord[] items)
        {
            _requestAutoSchedulerFailedReasons.Clear();

            _requestAutoSchedulerFailedReasons.AddRange(
                [.. items.Select(i => (AutoSchedulerFailedReason)Int32.Parse(i.Id))]);
        }

        private void HandleScheduleStatusSelected(SingleSelectFilter.FilterRecord item)
        {
            _searchClaimAgreementsRequest.AgreementAutoSchedulerStatus = item is not null ? (AgreementAutoSchedulerStatus)Int32.Parse(item.Id) : null;
        }

        /// <summary>
        /// Seeds the request with the picker's initial partner; nothing is added when no partner is
        /// given.
        /// </summary>
        private void HandleInitialPartnerSelection(Guid? selectedPartner)
        {
            if (selectedPartner.HasValue)
            {
                _searchClaimAgreementsRequest.PartnerIds.Add(selectedPartner.Value);
            }
        }

        /// <summary>
        /// Reads partnerId, name, currency, agreementType and scheduledStatus from the URL into the
        /// filter state, then navigates to the bare listing address. Blank or unparsable values are
        /// skipped, so a partnerId that is not a Guid leaves no initial partner.
        /// </summary>
        private void HandleQueryParameters()
        {
            var uri = new Uri(NavManager.Uri);
            var parsedQuery = HttpUtility.ParseQueryString(uri.Query);

            if (parsedQuery.Count == 0) return;

            var partnerId = parsedQuery["partnerId"];
            var name = parsedQuery["name"];
            var currency = parsedQuery["currency"];
            var agreementType = parsedQuery["agreementType"];
            var scheduleStatus = parsedQuery["scheduledStatus"];

            if (!String.IsNullOrWhiteSpace(partnerId) && Guid.TryParse(partnerId, out var partnerGuid))
            {
                _initiallySelectedTradingPartnerId = partnerGuid;
            }

            if (!String.IsNullOrWhiteSpace(name))
            {
                _searchClaimAgreementsRequest.SearchString = name;
            }

            if (!String.IsNullOrWhiteSpace(currency))
            {
                _initiallySelectedCurrencyCode = new SingleSelectFilter.FilterRecord(currency, currency);
                SelectedCurrency = currency;
            }

            if (!String.IsNullOrWhiteSpace(agreementType))
            {
                _initiallySelectedAgreementType = new SingleSelectFilter.FilterRecord(agreementType, agreementType);
                // Enum.TryParse accepts either the member name or its number; if neither parses,
                // the type filter stays null while the initial record still shows the raw text.
                SelectedAgreementType = Enum.TryParse<AgreementType>(agreementType, out var type) ? type : null;
            }

            // A missing parameter is null, which fails TryParse, so no status is set.
            if (Enum.TryParse<AgreementAutoSchedulerStatus>(scheduleStatus, out var status))
            {
                _initiallySelectedScheduledStatus = new SingleSelectFilter.FilterRecord(((int)status).ToString(), status.GetDisplayName());
                _searchClaimAgreementsRequest.AgreementAutoSchedulerStatus = status;
            }

            // This removes all query parameters
            NavManager.NavigateTo($"/{TenantIdentifier}/claim-agreements-listing");
        }

        /// <summary>
        /// Clears every filter, resets each selector and searches again; the category and scheduler
        /// filters are touched only when their features are on.
        /// </summary>
        private async Task ClearSelectedFilters()
        {
            if (_categoriesFlag)
            {
                _searchClaimAgreementsRequest.Categories.Clear();
                // The null-forgiving operator assumes the category selector exists whenever the
                // categories flag is on.
                await _categorySelector!.Reset();
            }

            if (_canRescheduleAgreements is true && TenantHasAutoScheduling is true)
            {
                await ClearAutoSchedulerRelatedFilters();
            }

            _searchClaimAgreementsRequest.SearchString = null;
            _searchClaimAgreementsRequest.PartnerIds.Clear();
            // The selectors' Reset raises no FilterClosed, so the values they fed are cleared here.
            SelectedCurrency = null;
            SelectedAgreementType = null;
            await _partnerPickerFilter.Reset();
            await _currencySelector.Reset();
            await _agreementTypeSelector.Reset();

            await SearchAgreements();
        }

        /// <summary>
        /// Copies the Selected values and the filter state into a new request, keeping categories,
        /// schedule status and failure reasons only when the flags, user type and mode allow, then
        /// stores the payload on success or shows an error toast.
        /// </summary>
        private async Task SearchAgreements()
        {
            if (_isSearching) return;

            _isSearching = true;
            // The selection is cleared before sending, since the selected agreements may not
            // appear in the new result.
            _selectedAgreements.Clear();

            _searchClaimAgreementsRequest.CurrencyCode = SelectedCurrency;
            _searchClaimAgreementsRequest.AgreementType = SelectedAgreementType;

            // Convert "Uncategorized" to "uncategorized" so that Api will interpret it correctly
            if (_categoriesFlag && _searchClaimAgreementsRequest.Categories.Count > 0 &&
                _searchClaimAgreementsRequest.Categories.IndexOf(
                    AgreementsListing.Uncategorized) > -1)
            {
                // The change is made in the stored list, so later searches already carry the
                // lowercase value.
                _searchClaimAgreementsRequest.Categories[
                    _searchClaimAgreementsRequest.Categories.IndexOf(AgreementsListing.Uncategorized)
                ] = "uncategorized";
            }

            var agreementsRequest = new SearchClaimAgreementsRequest
            {
                SearchString = _searchClaimAgreementsRequest.SearchString,
                PartnerIds = _searchClaimAgreementsRequest.PartnerIds,
                CurrencyCode = _searchClaimAgreementsRequest.CurrencyCode,
                AgreementType = _searchClaimAgreementsRequest.AgreementType,
                Categories = _categoriesFlag ? _searchClaimAgreementsRequest.Categories : [],
                AgreementAutoSchedulerStatus = _canRescheduleAgreements ? _searchClaimAgreementsRequest.AgreementAutoSchedulerStatus : null,
                AutoSchedulerFailedReasons = _canRescheduleAgreements && UserTypeIsAdmin && SelectedMode == AgreementListingMode.SchedulingErrors ? _requestAutoSchedulerFailedReasons : null
            };

            var result = await Mediator.Send(agreementsRequest);

            if (result.IsSuccess)
            {
                _agreements = result.Payload;
            }
            else
            {
                ToastService.RaiseError(AgreementsListing.ErrorRetrievingAgreementDataMessage);
            }

            _isSearching = false;
        }

        /// <summary>
        /// Sends the selected ids with the current time. On success, the count for the toast is
        /// read before SearchAgreements clears the selection; on failure, the payload is shown as
        /// the error.
        /// </summary>
        private async Task RescheduleAgreements()
        {
            _isRescheduling = true;

            var result = await Mediator.Send(new RescheduleAgreementsRequest(
                [.. _selectedAgreements.Select(o => o.Id)], DateTimeOffset.Now));

            if (result.IsSuccess)
            {
                _isRescheduling = false;
                var successMessage = AgreementsListing.RescheduleAgreementsSuccessMessage;
                ToastService.RaiseSuccess(String.Format(successMessage, _selectedAgreements.Count));
                await SearchAgreements();
            }
            else
            {
                _isRescheduling = false;
                ToastService.RaiseError(result.Payload);
            }
        }

        /// <summary>
        /// Works like RescheduleAgreements but sends no time; the success toast also reads the
        /// count before the refresh clears the selection.
        /// </summary>
        private async Task ScheduleAgreements()
        {
            _isScheduling = true;

            var result = await Mediator.Send(new ScheduleAgreementsRequest([.. _selectedAgreements.Select(o => o.Id)]));

            if (result.IsSuccess)
            {
                _isScheduling = false;
                ToastService.RaiseSuccess(String.Format(AgreementsListing.ScheduleAgreementsSuccessMessage, _selectedAgreements.Count));
                await SearchAgreements();
            }
            else
            {
                _isScheduling = false;
                ToastService.RaiseError(result.Payload);
            }
        }

        /// <summary>
        /// The list is refreshed only when the bulk categorizing call reports success, and the busy
        /// flag is cleared either way.
        /// </summary>
        private async Task CategorizeAgreements(string category)
        {
            _isCategorizing = true;

            var successful = await Mediator.QueueBulkCategorizingAsync(category, _selectedAgreements, ToastService);
            
            if (successful)
            {
                await SearchAgreements();
            }

            _isCategorizing = false;
        }

        /// <summary>
        /// Non-admins lose the Categorize, SchedulingErrors and Schedule modes whatever the flags
        /// say.
        /// </summary>
        private void HandleVisibleModes()
        {
            if (!UserTypeIsAdmin)
            {
                _modes.Remove(((int)AgreementListingMode.Categorize).ToString());
                _modes.Remove(((int)AgreementListingMode.SchedulingErrors).ToString());
                _modes.Remove(((int)AgreementListingMode.Schedule).ToString());
            }
        }

        /// <summary>
        /// Reached only for the first tenant key. It loads currencies, then categories when the
        /// flag is on, and then runs the page's first agreement search.
        /// </summary>
        private async Task HandleTenantKeyChange()
        {
            await LoadCurrencies();

            if (_categoriesFlag)
            {
                await SearchForCategories(null);
            }

            await SearchAgreements();
        }

        private async Task ClearAutoSchedulerRelatedFilters()
        {
            // The error-state selector is reset in both branches below.
            await TryResetErrorStateSelector();

            // In error mode the failed-reason filter stays but the status filter is dropped;
            // outside it the failed reasons and the status are dropped and the status selector is
            // reset, so the search matches what the filters show.
            if (SelectedMode != AgreementListingMode.SchedulingErrors)
            {
                _requestAutoSchedulerFailedReasons.Clear();
                _searchClaimAgreementsRequest.AgreementAutoSchedulerStatus = null;
                await TryResetScheduleStatusSelectorSelector();
            }
            else
            {
                _searchClaimAgreementsRequest.AgreementAutoSchedulerStatus = null;
            }
        }

        /// <summary>
        /// Skips the reset when the selector reference is null.
        /// </summary>
        private async Task TryResetErrorStateSelector()
        {
            if (_errorStateSelector is not null)
            {
                await _errorStateSelector.Reset();
            }
        }

        private async Task TryResetScheduleStatusSelectorSelector()
        {
            if (_scheduleStatusSelector is not null)
            {
                await _scheduleStatusSelector.Reset();
            }
        }
    }
}
