/*
 * Code-behind for the settlement agreements listing page. On start it reads four feature flags,
 * checks the user's permissions for the active tenant, prunes the listing modes the user may not
 * use and loads currencies, then applies any filters passed in the query string. The filter
 * handlers only write into one shared request object and a few selected values. SearchAgreements
 * copies that state into a new request, applying the flag and mode rules, and sends it through
 * Mediator. Schedule, reschedule and categorize actions work on the checked rows and then search
 * again. Tenant setup needs the flags already read, because it prunes modes from a dictionary that
 * never gets them back.
 */
using ClaimsManagement.Client.Extensions;
using ClaimsManagement.Client.Features.AgreementsListing.Shared;
using ClaimsManagement.Client.Features.Permissions;
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Client.Features.Shared.PartnerPicker;
using ClaimsManagement.Client.Helpers;
using ClaimsManagement.Client.Infrastructure.Toast;
using ClaimsManagement.Client.State;
using ClaimsManagement.Languages.Features.AgreementsListing;
using ClaimsManagement.Shared.Features.AgreementsListing.Settlements;
using ClaimsManagement.Shared.Features.AgreementsListing.Shared;
using ClaimsManagement.Shared.Features.Permissions;
using ClaimsManagement.Shared.Features.Shared;
using ClaimsManagement.Shared.Infrastructure.FeatureFlags;
using Enable.Design.Filters;
using Enable.EnumDisplayName;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System.Web;
using ClaimsManagement.Client.Features.AgreementsListing.Shared;
using ClaimsManagement.Client.Infrastructure.FeatureFlags;
using ListingResources = ClaimsManagement.Languages.Features.AgreementsListing.AgreementsListing;

#pragma warning disable 1591

namespace ClaimsManagement.Client.Features.AgreementsListing.Settlements
{
    [Authorize]
    [Route("/{TenantIdentifier}/settlement-agreements-listing")]
    public partial class SettlementAgreementsListingPage
    {
        [CascadingParameter] private TenantSettingMapping? ActiveTenant { get; set; }
        [Parameter] public string? TenantIdentifier { get; set; }
        [Inject] private IPermissionsService PermissionsService { get; set; } = null!;
        [Inject] private BreadcrumbsState BreadcrumbsState { get; set; } = null!;
        [Inject] private EnableToastService ToastService { get; set; } = null!;
        [Inject] private IFeatureFlagService FeatureFlagService { get; set; } = null!;
        [Inject] private NavigationManager NavManager { get; set; } = null!;
        [Inject] private IMediator Mediator { get; set; } = null!;
        
        /// <summary>
        /// Collects the current filter state between searches. Handlers mutate it in place, and
        /// SearchAgreements builds a fresh request from it, so its PartnerIds and Categories lists
        /// are handed over by reference.
        /// </summary>
        private SearchSettlementAgreementsRequest _searchSettlementAgreementsRequest = new();
        private CategorizeAgreementsModal? _categorizeModal;
        private PartnerPickerFilter? _partnerPickerFilter;
        private SingleSelectFilter? _currencySelector;
        private SingleSelectFilter? _agreementTypeSelector;
        private SingleSelectFilter? _modeSelector;
        private MultiSelectFilter? _categorySelector;
        private MultiSelectFilter? _errorStateSelector;
        private SingleSelectFilter? _scheduleStatusSelector;
        private ICollection<Agreement>? _agreements;
        /// <summary>
        /// Kept outside the request because failed reasons are sent only in SchedulingErrors mode,
        /// for admins with the rescheduling flag on.
        /// </summary>
        private readonly List<AutoSchedulerFailedReason> _requestAutoSchedulerFailedReasons = new();
        /// <summary>
        /// These three initial selections are set only by HandleQueryParameters.
        /// </summary>
        private SingleSelectFilter.FilterRecord? _initiallySelectedCurrencyCode;
        private SingleSelectFilter.FilterRecord? _initiallySelectedAgreementType;
        private SingleSelectFilter.FilterRecord? _initiallySelectedScheduledStatus;
        /// <summary>
        /// Emptied at the start of every search, since the rows it held are replaced.
        /// </summary>
        private List<Agreement> _selectedAgreements = new();
        private SingleSelectFilter.FilterRecord[] _currencies = Array.Empty<SingleSelectFilter.FilterRecord>();
        /// <summary>
        /// Modes are removed by the string keys "0", "1" and "2" and never added back, so each
        /// removal lasts for the page's lifetime.
        /// </summary>
        private readonly Dictionary<string, AgreementListingMode> _modes = EnumHelpers.GetAsDictionary<AgreementListingMode>();
        private MultiSelectFilter.FilterRecord[] _categories = Array.Empty<MultiSelectFilter.FilterRecord>();
        /// <summary>
        /// The error-state, agreement-type and status records all take the enum's numeric value as
        /// Id and its display name as Name. The selection handlers reverse this with int.Parse, so
        /// an enum member with value 3 becomes Id "3" and is read back as that member.
        /// </summary>
        private readonly MultiSelectFilter.FilterRecord[] _errorStates = Enum.GetValues(typeof(AutoSchedulerFailedReason)).Cast<AutoSchedulerFailedReason>().Select(o => new MultiSelectFilter.FilterRecord(((int)o).ToString(), o.GetDisplayName())).ToArray();
        private readonly SingleSelectFilter.FilterRecord[] _agreementTypes = Enum.GetValues(typeof(AgreementType)).Cast<AgreementType>().Select(o => new SingleSelectFilter.FilterRecord(((int)o).ToString(), o.GetDisplayName())).ToArray();
        private readonly SingleSelectFilter.FilterRecord[] _agreementAutoSchedulerStatus = Enum.GetValues(typeof(AgreementAutoSchedulerStatus)).Cast<AgreementAutoSchedulerStatus>().Select(o => new SingleSelectFilter.FilterRecord(((int)o).ToString(), o.GetDisplayName())).ToArray();
        private string? SelectedCurrency { get; set; }
        private AgreementListingMode? SelectedMode { get; set; }
        private AgreementType? SelectedAgreementType { get; set; }
        
        private bool UserTypeIsAdmin => _userType is UserType.PlatformAdmin or UserType.TenantAdmin;
        private bool UserTypeIsTenantAdmin => _userType is UserType.TenantAdmin;
        public bool IsInitiallyLoading { get; set; } = true;
        private bool _isSearching;
        private bool _isCategorizing;
        private bool _isRescheduling;
        private bool _isScheduling;
        private UserType? _userType;
        private Guid? _cachedTenantKey;
        private bool TenantHasAutoScheduling => ActiveTenant is { EnableAutoScheduling: true };
        private bool _categoriesFlag;
        private bool _canRescheduleAgreements;
        private bool _canScheduleAgreements;
        /// <summary>
        /// Enabled for 1 to 15 selected rows, so selecting 16 disables rescheduling.
        /// </summary>
        private bool RescheduleButtonDisabled => _selectedAgreements.Count == 0 || _selectedAgreements.Count > 15;
        private Guid? _initiallySelectedTradingPartnerId;
        private bool _updatingCategoryUpdatesClaimsFlag;
        private string RescheduleButtonLabel => _isRescheduling ? ListingResources.Rescheduling : ListingResources.Reschedule;
        /// <summary>
        /// Only tenant admins are capped at 100 rows. With 150 selected, a tenant admin's button is
        /// disabled, while a platform admin's stays enabled.
        /// </summary>
        private bool ScheduleButtonDisabled => _selectedAgreements.Count == 0 || (UserTypeIsTenantAdmin && _selectedAgreements.Count > 100);
        private string ScheduleButtonLabel => _isScheduling ? ListingResources.Scheduling : ListingResources.Schedule;
        private string CategorizeButtonLabel => _isCategorizing ? ListingResources.Categorizing : ListingResources.Categorize;

        protected override async Task OnInitializedAsync()
        {
            // The four flag lookups start together and are awaited as one. Reading .Result
            // afterwards does not block, because WhenAll has completed every task.
            var categoriesTask = FeatureFlagService.IsEnabled(FeatureFlagNames.Categories);
            var rescheduleAgreementsTask = FeatureFlagService.IsEnabled(FeatureFlagNames.ReschedulingAgreements);
            var scheduleAgreementsTask = FeatureFlagService.IsEnabled(FeatureFlagNames.ScheduleAgreements);
            var updatingCategoryUpdatesClaimsTask = FeatureFlagService.IsEnabled(FeatureFlagNames.UpdatingCategoryUpdatesClaims);

            await Task.WhenAll(categoriesTask, rescheduleAgreementsTask, scheduleAgreementsTask, updatingCategoryUpdatesClaimsTask);

            _categoriesFlag = categoriesTask.Result;
            _canRescheduleAgreements = rescheduleAgreementsTask.Result;
            _canScheduleAgreements = scheduleAgreementsTask.Result;
            _updatingCategoryUpdatesClaimsFlag = updatingCategoryUpdatesClaimsTask.Result;

            if (!_categoriesFlag)
            {
                _modes.Remove(0.ToString());
            }
            
            // ActiveTenant can still be null here. In that case OnParametersSetAsync runs tenant
            // setup later, because _userType is then still null.
            if (ActiveTenant != null)
            {
                await SetupDataRelatedToTenant();
            }

            // The query is read after tenant setup. It only records the initial selections and
            // does not search.
            HandleQueryParameters();
            
            IsInitiallyLoading = false;
        }

        protected override async Task OnParametersSetAsync()
        {
            // A tenant cascading in while initialization still reads the flags and the query waits
            // for the call that follows it: the flags decide which modes tenant setup removes, for
            // good, and the query the first search.
            if (ActiveTenant == null || IsInitiallyLoading)
                return;

            // A null _userType means tenant setup has not run yet. Setup sets _userType even when
            // it redirects, so it runs at most once per tenant arrival.
            if (_userType == null)
            {
                await SetupDataRelatedToTenant();
            }

            // First pass: the cache is null, so tenantChanging is true, the current id is cached,
            // the ids match and HandleTenantKeyChange does the first data load. If a different
            // tenant id arrives later, the cache keeps the old id and the mismatch sends the user
            // home.
            var tenantChanging = _cachedTenantKey != ActiveTenant!.Id;
            _cachedTenantKey ??= ActiveTenant!.Id;

            if (_cachedTenantKey != ActiveTenant!.Id)
            {
                NavigateToHomePage();
                
                return;
            }

            BreadcrumbsState.SetCurrentPage(Languages.General.Breadcrumbs.Agreements, Languages.General.Breadcrumbs.Settlements);

            if (tenantChanging)
            {
                await HandleTenantKeyChange();
            }
            
            // Runs on every parameter pass, so non-admins never see the three admin-only modes,
            // whatever setup removed.
            HandleVisibleModes();
            
            IsInitiallyLoading = false;
        }

        /// <summary>
        /// Fetches the user's permissions for the tenant and records the user type, which the admin
        /// checks and button limits read from then on.
        /// </summary>
        private async Task SetupDataRelatedToTenant()
        {
            var userPermissions = await PermissionsService.GetPermissionsForTenant(ActiveTenant!);
            _userType = userPermissions.UserType;
            
            // Collaborators and users with no settlements permissions are sent home; the mode pruning
            // and currency load below are skipped for them.
            if (userPermissions.UserType == UserType.Collaborator || !userPermissions.HasAnySettlementsPermissions)
            {
                NavigateToHomePage();

                return;
            }

            // Mode "1" needs the rescheduling flag, tenant auto-scheduling and an admin user.
            // Failing any one of them removes it.
            if (!_canRescheduleAgreements || !TenantHasAutoScheduling || !UserTypeIsAdmin)
            {
                _modes.Remove(1.ToString());
            }

            // Mode "2" follows the same rule but uses the scheduling flag.
            if (!_canScheduleAgreements || !TenantHasAutoScheduling || !UserTypeIsAdmin)
            {
                _modes.Remove(2.ToString());
            }
            
            await LoadCurrencies();
        }

        /// <summary>
        /// Maps each returned category to a record with Id set to the category id and Name set to
        /// its name. The localized Uncategorized entry, with an empty Guid as Id, goes first when
        /// the search is empty or is contained in that label.
        /// </summary>
        private async Task SearchForCategories(string search)
        {
            var response = await Mediator.Send(new GetCategoriesRequest(search));
            if (response is { IsSuccess: true, Payload: not null })
            {
                var results = response.Payload.Select(r => new MultiSelectFilter.FilterRecord(r.Id.ToString(), r.Name)).ToArray();
                // The IsNullOrEmpty check comes first, so the null search from
                // HandleTenantKeyChange never reaches Contains.
                if (string.IsNullOrEmpty(search) || Languages.Features.AgreementsListing.AgreementsListing.Uncategorized.Contains(search, StringComparison.InvariantCultureIgnoreCase))
                {
                    var uncategorized = results.ToList();
                    uncategorized.Insert(0, new MultiSelectFilter.FilterRecord(Guid.Empty.ToString(), Languages.Features.AgreementsListing.AgreementsListing.Uncategorized));
                    _categories = uncategorized.ToArray();
                }
                else
                {
                    _categories = results;
                }
            }
            else
            {
                // On failure the previous category list stays as it was.
                ToastService.RaiseError(Languages.Features.AgreementsListing.AgreementsListing.ErrorRetrievingCategoriesDataMessage);
            }
        }
        
        private async Task LoadCurrencies()
        {
            var currenciesRequest = await Mediator.Send(new GetCurrenciesRequest());
            if (currenciesRequest is { IsSuccess: true, Payload: not null })
            {
                // Id and Name are both the currency code, ordered by code. A failed response
                // leaves the earlier list without any message.
                _currencies = currenciesRequest.Payload.Select(o => new SingleSelectFilter.FilterRecord(o.Code, o.Code)).OrderBy(o => o.Id).ToArray();
            }
        }

        private void NavigateToHomePage()
        {
            // forceLoad is false, so navigation stays within the running app.
            NavManager.NavigateTo($"/{TenantIdentifier}", false);
        }

        private void HandleCurrencySelected(SingleSelectFilter.FilterRecord? currency)
        {
            // Name holds the currency code, and SearchAgreements copies it into the request.
            SelectedCurrency = currency?.Name;
        }

        /// <summary>
        /// Unlike the other handlers, a mode change searches at once after clearing the
        /// auto-scheduler filters, which depend on the mode.
        /// </summary>
        private async Task HandleModeSelected(SingleSelectFilter.FilterRecord? mode)
        {
            SelectedMode = mode is null ? null : (AgreementListingMode)int.Parse(mode.Id);

            if (_canRescheduleAgreements && TenantHasAutoScheduling)
            {
                await ClearAutoSchedulerRelatedFilters();
            }
            
            await SearchAgreements();
        }
        
        private void HandleAgreementTypeSelected(SingleSelectFilter.FilterRecord? agreementType)
        {
            SelectedAgreementType = agreementType is null ? null : (AgreementType)int.Parse(agreementType.Id);
        }

        private void HandlePartnersCleared()
        {
            _searchSettlementAgreementsRequest.PartnerIds.Clear();
        }

        /// <summary>
        /// Adds without checking for duplicates. HandleMultiplePartnerSelected replaces the whole
        /// list instead.
        /// </summary>
        private void HandleSinglePartnerSelected(Guid selectedPartner)
        {
            _searchSettlementAgreementsRequest.PartnerIds.Add(selectedPartner);
        }

        private void HandleMultiplePartnerSelected(Guid[] selectedPartners)
        {
            _searchSettlementAgreementsRequest.PartnerIds.Clear();
            _searchSettlementAgreementsRequest.PartnerIds.AddRange(selectedPartners);
        }

        private void HandleCategoriesSelected(MultiSelectFilter.FilterRecord[] items)
        {
            _searchSettlementAgreementsRequest.Categories.Clear();
            // Categories are stored by Name, not Id. The localized Uncategorized label is
            // therefore sent as text and rewritten in SearchAgreements.
            _searchSettlementAgreementsRequest.Categories.AddRange(items.Select(i => i.Name).ToArray());
        }
        
        private void HandleErrorStateSelected(MultiSelectFilter.FilterRecord[] items)
        {
            _requestAutoSchedulerFailedReasons.Clear();
            // Record Ids are the numeric enum values, so they parse straight back into reasons.
            _requestAutoSchedulerFailedReasons.AddRange(items.Select(i => (AutoSchedulerFailedReason)int.Parse(i.Id)).ToArray());
        }
        
        private void HandleScheduleStatusSelected(SingleSelectFilter.FilterRecord? item)
        {
            _searchSettlementAgreementsRequest.AgreementAutoSchedulerStatus = item is not null ? (AgreementAutoSchedulerStatus)int.Parse(item.Id) : null;
        }
        
        private void HandleInitialPartnerSelection(Guid? selectedPartner)
        {
            if (selectedPartner.HasValue)
            {
                _searchSettlementAgreementsRequest.PartnerIds.Add(selectedPartner.Value);
            }
        }

        /// <summary>
        /// Reads partnerId, name, currency, agreementType and scheduledStatus once. It then
        /// navigates to the bare route so the query is dropped, and does so only when some query
        /// was present.
        /// </summary>
        private void HandleQueryParameters()
        {
            var uri = new Uri(NavManager.Uri);
            
            var query = HttpUtility.ParseQueryString(uri.Query);
            if (query.Count == 0)
            {
                return;
            }

            var partnerId = query["partnerId"];
            var name = query["name"];
            var currency = query["currency"];
            var agreementType = query["agreementType"];
            var scheduledStatus = query["scheduledStatus"];
        
            // A partner id that is not a valid Guid is ignored.
            if (!string.IsNullOrWhiteSpace(partnerId) && Guid.TryParse(partnerId, out var partnerIdGuid))
            {
                _initiallySelectedTradingPartnerId = partnerIdGuid;
            }

            if (!string.IsNullOrWhiteSpace(name))
            {
                _searchSettlementAgreementsRequest.SearchString = name;
            }

            if (!string.IsNullOrWhiteSpace(currency))
            {
                _initiallySelectedCurrencyCode = new SingleSelectFilter.FilterRecord(currency, currency);
                SelectedCurrency = currency;
            }

            // The record keeps the raw query text as both Id and Name. Enum.TryParse accepts
            // either a member name or a number, and anything else leaves the type unset.
            if (!string.IsNullOrWhiteSpace(agreementType))
            {
                _initiallySelectedAgreementType = new SingleSelectFilter.FilterRecord(agreementType, agreementType);
                SelectedAgreementType = Enum.TryParse(agreementType, out AgreementType type) ? type : null;
            }

            // A missing status is null, and TryParse returns false for it. A parsed status gets a
            // record in the same numeric-Id, display-name form as the status selector's options.
            if (Enum.TryParse(scheduledStatus, out AgreementAutoSchedulerStatus scheduleStatus))
            {
                _initiallySelectedScheduledStatus = new SingleSelectFilter.FilterRecord(((int)scheduleStatus).ToString(), scheduleStatus.GetDisplayName());
                _searchSettlementAgreementsRequest.AgreementAutoSchedulerStatus = scheduleStatus;
            }
            
            // Drops the query string, so a reload does not apply these filters again.
            NavManager.NavigateTo($"/{TenantIdentifier}/settlement-agreements-listing", false);
        }

        /// <summary>
        /// The selectors are dereferenced with "!", so they must already be rendered. The category
        /// selector is touched only when the categories flag is on.
        /// </summary>
        private async Task ClearSelectedFilters()
        {
            if (_categoriesFlag)
            {
                _searchSettlementAgreementsRequest.Categories.Clear();
                await _categorySelector!.Reset();
            }

            if (_canRescheduleAgreements && TenantHasAutoScheduling)
            {
                await ClearAutoSchedulerRelatedFilters();
            }

            _searchSettlementAgreementsRequest.SearchString = null;
            _searchSettlementAgreementsRequest.PartnerIds.Clear();
            // The selectors' Reset raises no FilterClosed, so the values they fed are cleared here.
            SelectedCurrency = null;
            SelectedAgreementType = null;
            await _partnerPickerFilter!.Reset();
            await _currencySelector!.Reset();
            await _agreementTypeSelector!.Reset();

            await SearchAgreements();
        }

        /// <summary>
        /// A call made while a search is running returns at once and is not queued.
        /// </summary>
        private async Task SearchAgreements()
        {
            if (_isSearching)
                return;
                
            _isSearching = true;
            _selectedAgreements.Clear();
            _searchSettlementAgreementsRequest.CurrencyCode = SelectedCurrency;
            _searchSettlementAgreementsRequest.AgreementType = SelectedAgreementType;
            // Replaces the first localized Uncategorized label with the literal "uncategorized" in
            // place, inside the stored list.
            if (_categoriesFlag && _searchSettlementAgreementsRequest.Categories.Count > 0 && _searchSettlementAgreementsRequest.Categories.IndexOf(Languages.Features.AgreementsListing.AgreementsListing.Uncategorized) > -1)
            {
                _searchSettlementAgreementsRequest.Categories[_searchSettlementAgreementsRequest.Categories.IndexOf(Languages.Features.AgreementsListing.AgreementsListing.Uncategorized)] = "uncategorized";
            }

            // The flags gate what is sent. Categories become an empty list when the categories
            // flag is off, and the status becomes null when the rescheduling flag is off. Failed
            // reasons go only in SchedulingErrors mode, for admins with that flag.
            var agreementResult = await Mediator.Send(new SearchSettlementAgreementsRequest
            {
                SearchString = _searchSettlementAgreementsRequest.SearchString,
                PartnerIds = _searchSettlementAgreementsRequest.PartnerIds,
                CurrencyCode = _searchSettlementAgreementsRequest.CurrencyCode,
                AgreementType = _searchSettlementAgreementsRequest.AgreementType,
                Categories = _categoriesFlag ? _searchSettlementAgreementsRequest.Categories : new(),
                AgreementAutoSchedulerStatus = _canRescheduleAgreements is false ? null : _searchSettlementAgreementsRequest.AgreementAutoSchedulerStatus,
                AutoSchedulerFailedReasons = _canRescheduleAgreements && UserTypeIsAdmin && SelectedMode == AgreementListingMode.SchedulingErrors ? _requestAutoSchedulerFailedReasons : null
            });

            if (agreementResult.IsSuccess)
            {
                _agreements = agreementResult.Payload;
            }
            else
            {
                // On failure the previous result list stays on screen.
                ToastService.RaiseError(Languages.Features.AgreementsListing.AgreementsListing.ErrorRetrievingAgreementDataMessage);
            }

            _isSearching = false;
        }

        private async Task RescheduleAgreements()
        {
            _isRescheduling = true;
            // Sends the selected ids with the current local time.
            var result = await Mediator.Send(new RescheduleAgreementsRequest(_selectedAgreements.Select(o => o.Id).ToList(), DateTimeOffset.Now));

            if (result.IsSuccess)
            {
                _isRescheduling = false;
                var message = Languages.Features.AgreementsListing.AgreementsListing.RescheduleAgreementsSuccessMessage;
                // The count is read before SearchAgreements clears the selection. Reversing these
                // steps would report zero.
                ToastService.RaiseSuccess(string.Format(message, _selectedAgreements.Count));
                await SearchAgreements();
            }
            else
            {
                _isRescheduling = false;
                // The failure payload is shown directly as the error text.
                ToastService.RaiseError(result.Payload);
            }
        }
        
        private async Task ScheduleAgreements()
        {
            _isScheduling = true;
            var result = await Mediator.Send(new ScheduleAgreementsRequest(_selectedAgreements.Select(o => o.Id).ToList()));

            if (result.IsSuccess)
            {
                _isScheduling = false;
                // As with rescheduling, the count must be formatted before the refresh empties the
                // selection.
                ToastService.RaiseSuccess(string.Format(ListingResources.ScheduleAgreementsSuccessMessage, _selectedAgreements.Count));
                await SearchAgreements();
            }
            else
            {
                _isScheduling = false;
                ToastService.RaiseError(result.Payload);
            }
        }
        
        private async Task CategorizeAgreements(string category)
        {
            _isCategorizing = true;
            // The extension method reports success as a bool, and the list is refreshed only when
            // it returns true.
            if (await Mediator.QueueBulkCategorizingAsync(category, _selectedAgreements, ToastService))
            {
                await SearchAgreements();
            }

            _isCategorizing = false;
        }

        private void HandleVisibleModes()
        {
            if (!UserTypeIsAdmin)
            {
                _modes.Remove(0.ToString());
                _modes.Remove(1.ToString());
                _modes.Remove(2.ToString());
            }
        }

        private async Task HandleTenantKeyChange()
        {
            await LoadCurrencies();

            if (_categoriesFlag)
            {
                // A null search loads every category, with Uncategorized first.
                await SearchForCategories(null);
            }

            // Runs after currencies and categories load, so the first results match the freshly
            // loaded filters.
            await SearchAgreements();
        }

        private async Task ClearAutoSchedulerRelatedFilters()
        {
            await TryResetErrorStateSelector();
            
            // In scheduling-errors mode the status selector is not rendered, so only its request
            // value is cleared; in other modes the failed reasons and the status are cleared and
            // the status selector is reset.
            if (SelectedMode != AgreementListingMode.SchedulingErrors)
            {
                _requestAutoSchedulerFailedReasons.Clear();
                _searchSettlementAgreementsRequest.AgreementAutoSchedulerStatus = null;
                await TryResetScheduleStatusSelectorSelector();
            }
            else
            {
                _searchSettlementAgreementsRequest.AgreementAutoSchedulerStatus = null;
            }
        }

        /// <summary>
        /// The error-state and status selectors may not be rendered in every mode, so both are
        /// reset only when present.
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
