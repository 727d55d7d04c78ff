using System.Diagnostics;
using System.Web;
using ClaimsManagement.Client.Features.Permissions;
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Client.Features.Shared.PartnerPicker;
using ClaimsManagement.Client.Infrastructure.Toast;
using ClaimsManagement.Client.State;
using ClaimsManagement.Languages.Features.Listing.Claims;
using ClaimsManagement.Languages.General;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Listing;
using ClaimsManagement.Shared.Features.Listing.Claims;
using ClaimsManagement.Shared.Features.Permissions;
using ClaimsManagement.Shared.Features.Shared;
using Enable.Design.Filters;
using Enable.EnumDisplayName;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Claim = ClaimsManagement.Shared.Features.Listing.Claims.SearchClaimsRequest.Claim;

namespace ClaimsManagement.Client.Features.Listing.Claims
{
    /// <summary>
    /// Lists the tenant's claims with filters, opens a claim on row click, and runs the bulk
    /// delete, post and settle actions and the ERP download of the filtered list.
    /// </summary>
    [Authorize]
    [Route("/{TenantIdentifier}/claims-listing")]
    public partial class ClaimsListingPage
    {
        private const string AllStatuses = "All";
        private const string Outstanding = "Outstanding";

        /// <summary>
        /// Raised and not yet settled, as the home tiles count them; Draft and Scheduled are not
        /// raised yet and Settled is done.
        /// </summary>
        private static readonly ClaimStatus[] OutstandingStatuses =
        [
            ClaimStatus.Open, ClaimStatus.Queried, ClaimStatus.OnHold, ClaimStatus.Closed,
            ClaimStatus.ReadyToPost, ClaimStatus.Posted, ClaimStatus.ReadyToAllocate
        ];

        private readonly SearchClaimsRequest _searchClaimsRequest = new();
        /// <summary>
        /// The filters of the last search, so the ERP download exports the list on screen rather
        /// than filters edited since.
        /// </summary>
        private ListingFilters _appliedFilters = new(null, [], null, null, [], null, false);
        private PartnerPickerFilter _partnerPickerFilter = default!;
        private SingleSelectFilter _statusSelector = default!;
        private SingleSelectFilter _currencySelector = default!;
        private ConfirmBulkActionModal _deleteModal = default!;
        private ConfirmBulkActionModal _postModal = default!;
        private ConfirmBulkActionModal _settleModal = default!;
        private Claim[]? _claims;
        private List<Claim> _selectedClaims = [];

        /// <summary>
        /// Status option ids are "All", "Outstanding" or a status name, the values the home tiles
        /// send as the status query parameter.
        /// </summary>
        private readonly SingleSelectFilter.FilterRecord[] _statuses =
        [
            new(AllStatuses, ClaimsListing.All),
            new(Outstanding, ClaimsListing.Outstanding),
            .. Enum.GetValues<ClaimStatus>().Select(s => new SingleSelectFilter.FilterRecord(s.ToString(), s.GetDisplayName()))
        ];
        private SingleSelectFilter.FilterRecord[] _currencies = [];
        private SingleSelectFilter.FilterRecord? _initiallySelectedStatus;
        private SingleSelectFilter.FilterRecord? _initiallySelectedCurrencyCode;
        private Guid? _initiallySelectedTradingPartnerId;

        private UserPermissions? _permissions;
        private Guid? _cachedTenantKey;
        private bool _isSearching;
        private bool _isBulkActing;
        private bool _fileRequestIsGenerating;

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
        private NavigationManager NavManager { get; set; } = default!;

        [Inject]
        private IJSRuntime JsRuntime { get; set; } = default!;

        [Inject]
        private IMediator Mediator { get; set; } = default!;

        public bool IsInitiallyLoading { get; set; } = true;

        private bool CanViewClaims => _permissions is { HasAnyClaimsPermissions: true };

        /// <summary>
        /// Rows are selectable for internal users; whether they may write is the server's call, and
        /// a refusal comes back as the bulk-actions permission message.
        /// </summary>
        private bool CanUseBulkActions => _permissions is not null && _permissions.UserType != UserType.Collaborator;

        private string GenerateErpButtonLabel => _fileRequestIsGenerating ? ClaimsListing.GeneratingErpFile : General.Download;

        protected override async Task OnInitializedAsync()
        {
            // The query is read before anything is awaited, since a tenant cascading in meanwhile
            // starts the first search from OnParametersSetAsync. The page shows once a tenant is
            // there, so the partner filter first renders with one and can show the query's partner.
            HandleQueryParameters();

            if (ActiveTenant is not null)
            {
                await SetupDataRelatedToTenant();
            }
        }

        protected override async Task OnParametersSetAsync()
        {
            if (ActiveTenant is null) return;

            // Null permissions mean the tenant cascaded in after initialization.
            if (_permissions is null)
            {
                await SetupDataRelatedToTenant();
            }

            var tenantKeyChanged = _cachedTenantKey != ActiveTenant.Id;
            _cachedTenantKey ??= ActiveTenant.Id;

            // A different tenant after the first load sends the user home instead of reloading
            // this page for the new tenant.
            if (_cachedTenantKey != ActiveTenant.Id)
            {
                NavigateToHomePage();
                return;
            }

            BreadcrumbsState.SetCurrentPage(Breadcrumbs.Listing, Breadcrumbs.Claims);

            if (tenantKeyChanged && CanViewClaims)
            {
                await SearchClaims();
            }

            IsInitiallyLoading = false;
        }

        private async Task SetupDataRelatedToTenant()
        {
            _permissions = await PermissionsService.GetPermissionsForTenant(ActiveTenant!);

            // The same gate as the claims menu.
            if (!_permissions.HasAnyClaimsPermissions)
            {
                NavigateToHomePage();
                return;
            }

            await LoadCurrencies();
        }

        private async Task LoadCurrencies()
        {
            var result = await Mediator.Send(new GetCurrenciesRequest());

            if (result is { IsSuccess: true, Payload: not null })
            {
                _currencies = result.Payload.Select(o => new SingleSelectFilter.FilterRecord(o.Code, o.Code))
                    .OrderBy(o => o.Id).ToArray();
            }
        }

        /// <summary>
        /// Reads the filters other pages send (partnerId, name, status, currency, paymentId; the
        /// activity log sends its own query string in the same keys), then drops the query string.
        /// </summary>
        private void HandleQueryParameters()
        {
            var query = HttpUtility.ParseQueryString(new Uri(NavManager.Uri).Query);

            if (query.Count == 0) return;

            // The partner goes into the request at once, so the first search is already narrowed;
            // the picker only shows it.
            if (Guid.TryParse(query["partnerId"], out var partnerId))
            {
                _initiallySelectedTradingPartnerId = partnerId;
                _searchClaimsRequest.PartnerIds.Add(partnerId);
            }

            if (!string.IsNullOrWhiteSpace(query["name"]))
            {
                _searchClaimsRequest.SearchString = query["name"];
            }

            if (StatusOption(query["status"]) is { } status)
            {
                _initiallySelectedStatus = status;
                _searchClaimsRequest.Statuses = StatusesFor(status);
            }

            if (!string.IsNullOrWhiteSpace(query["currency"]))
            {
                _initiallySelectedCurrencyCode = new SingleSelectFilter.FilterRecord(query["currency"]!, query["currency"]!);
                _searchClaimsRequest.CurrencyCode = query["currency"];
            }

            if (Guid.TryParse(query["paymentId"], out var paymentId))
            {
                _searchClaimsRequest.PaymentId = paymentId;
            }

            NavManager.NavigateTo($"/{TenantIdentifier}/claims-listing");
        }

        /// <summary>
        /// "Outstanding" or a status name or number, in any case, gives its option; anything else
        /// gives none.
        /// </summary>
        private SingleSelectFilter.FilterRecord? StatusOption(string? status)
            => string.Equals(status, Outstanding, StringComparison.OrdinalIgnoreCase)
                ? _statuses.Single(o => o.Id == Outstanding)
                : Enum.TryParse<ClaimStatus>(status, true, out var claimStatus) && Enum.IsDefined(claimStatus)
                    ? _statuses.Single(o => o.Id == claimStatus.ToString())
                    : null;

        /// <summary>
        /// No option or "All" searches every status.
        /// </summary>
        private static ClaimStatus[]? StatusesFor(SingleSelectFilter.FilterRecord? status) => status?.Id switch
        {
            null or AllStatuses => null,
            Outstanding => OutstandingStatuses,
            var name => [Enum.Parse<ClaimStatus>(name)]
        };

        private void HandleStatusSelected(SingleSelectFilter.FilterRecord? status)
        {
            _searchClaimsRequest.Statuses = StatusesFor(status);
        }

        private void HandleCurrencySelected(SingleSelectFilter.FilterRecord? currency)
        {
            _searchClaimsRequest.CurrencyCode = currency?.Name;
        }

        private void HandlePartnersCleared()
        {
            _searchClaimsRequest.PartnerIds.Clear();
        }

        private void HandleSinglePartnerSelected(Guid selectedPartner)
        {
            _searchClaimsRequest.PartnerIds.Add(selectedPartner);
        }

        private void HandleMultiplePartnerSelected(Guid[] selectedPartners)
        {
            _searchClaimsRequest.PartnerIds.Clear();
            _searchClaimsRequest.PartnerIds.AddRange(selectedPartners);
        }

        private async Task ClearSelectedFilters()
        {
            _searchClaimsRequest.SearchString = null;
            _searchClaimsRequest.PartnerIds.Clear();
            _searchClaimsRequest.Statuses = null;
            _searchClaimsRequest.CurrencyCode = null;
            _searchClaimsRequest.StartDate = null;
            _searchClaimsRequest.EndDate = null;
            _searchClaimsRequest.PaymentId = null;
            await _partnerPickerFilter.Reset();
            await _statusSelector.Reset();
            await _currencySelector.Reset();

            await SearchClaims();
        }

        private async Task SearchClaims()
        {
            // A search started while one is in flight is dropped rather than queued.
            if (_isSearching) return;

            _isSearching = true;
            // A new list, so the grid drops its selection along with the rows it may no longer list.
            _selectedClaims = [];

            _appliedFilters = new ListingFilters(_searchClaimsRequest.SearchString, [.. _searchClaimsRequest.PartnerIds],
                _searchClaimsRequest.StartDate, _searchClaimsRequest.EndDate, _searchClaimsRequest.Statuses ?? [],
                _searchClaimsRequest.CurrencyCode, false);

            var result = await Mediator.Send(_searchClaimsRequest);

            if (result.IsSuccess)
            {
                _claims = result.Payload;
            }
            else
            {
                // On failure the previous results stay on screen and only a toast is shown.
                ToastService.RaiseError(ClaimsListing.ErrorRetrievingClaimsDataMessage);
            }

            _isSearching = false;
        }

        private void NavigateToClaim(Claim claim)
        {
            NavManager.NavigateTo($"/{TenantIdentifier}/claim/{claim.Id}");
        }

        private void NavigateToHomePage()
        {
            NavManager.NavigateTo($"/{TenantIdentifier}");
        }

        private Task DeleteClaims()
            => RunBulkAction(new BulkDeleteClaimsRequest([.. _selectedClaims.Select(c => c.Id)]), ClaimsListing.ClaimsDeletedSuccessMessage);

        private Task MarkClaimsAsPosted()
            => RunBulkAction(new BulkMarkClaimsAsPostedRequest([.. _selectedClaims.Select(c => c.Id)]), ClaimsListing.ClaimsPostedSuccessMessage);

        private Task MarkClaimsAsSettled()
            => RunBulkAction(new BulkMarkClaimsAsSettledRequest([.. _selectedClaims.Select(c => c.Id)]), ClaimsListing.ClaimsSettledSuccessMessage);

        /// <summary>
        /// The server changes all the selected claims or none; on success the list is searched
        /// again so it shows the new statuses, on failure the handler's message is shown.
        /// </summary>
        private async Task RunBulkAction(IRequest<VoidResult<string>> request, string successMessage)
        {
            _isBulkActing = true;

            var result = await Mediator.Send(request);

            _isBulkActing = false;

            if (result.IsSuccess)
            {
                ToastService.RaiseSuccess(successMessage);
                await SearchClaims();
            }
            else
            {
                ToastService.RaiseError(result.Payload);
            }
        }

        private async Task QueueDownload()
        {
            _fileRequestIsGenerating = true;

            Result<Guid> queueResult = await Mediator.Send(new GenerateErpDownloadRequestFromListingRequest
            {
                SearchString = _appliedFilters.SearchString,
                PartnerIds = _appliedFilters.PartnerIds,
                StartDate = _appliedFilters.StartDate,
                EndDate = _appliedFilters.EndDate,
                Statuses = _appliedFilters.Statuses,
                CurrencyCode = _appliedFilters.CurrencyCode,
                IsSettlements = _appliedFilters.IsSettlements
            });

            if (queueResult.IsError)
            {
                ToastService.RaiseError(Languages.General.Shared.UnableToDownloadFileMessage);
            }
            else
            {
                ToastService.RaiseSuccess(Languages.General.Shared.DownloadSuccessfullyQueued);

                string? fileName = await AttemptToReturnFileName(queueResult.Payload);

                if (!string.IsNullOrEmpty(fileName))
                {
                    await DownloadGeneratedErpFile(fileName);
                }
            }

            _fileRequestIsGenerating = false;
        }

        /// <summary>
        /// Polls about once a second for up to a minute; a failed status call just waits and asks
        /// again, a reported error or the time running out shows the download error.
        /// </summary>
        private async Task<string?> AttemptToReturnFileName(Guid downloadRequestId)
        {
            Stopwatch timer = Stopwatch.StartNew();

            while (timer.Elapsed.TotalSeconds < 60)
            {
                var requestStatus = await Mediator.Send(new CheckDownloadStatusRequest(downloadRequestId));

                if (requestStatus.IsSuccess)
                {
                    if (requestStatus.Payload.DownloadHasErrored)
                    {
                        ToastService.RaiseError(Languages.General.Shared.UnableToDownloadFileMessage);
                        return null;
                    }

                    if (requestStatus.Payload.FileName != null)
                    {
                        return requestStatus.Payload.FileName;
                    }
                }

                await Task.Delay(TimeSpan.FromSeconds(1));
            }

            ToastService.RaiseError(Languages.General.Shared.UnableToDownloadFileMessage);
            return null;
        }

        private async Task DownloadGeneratedErpFile(string fileName)
        {
            // The file name becomes a route segment, so it is escaped.
            string fileUrl = $"/{DownloadGeneratedErpFileRequest.GetRoute(Uri.EscapeDataString(fileName))}";

            Result<string> tokenResult = await Mediator.Send(new UserAccessTokenRequest());
            if (tokenResult.IsError || string.IsNullOrEmpty(tokenResult.Payload))
            {
                ToastService.RaiseError(Languages.General.Shared.UnableToDownloadFileMessage);
                return;
            }

            // The script makes the request with the tenant and bearer token and saves the answer.
            await JsRuntime.InvokeVoidAsync("triggerFileDownload", fileName, fileUrl, ActiveTenant!.Id.ToString(), tokenResult.Payload);
        }
    }
}
