/*
 * Runs a tenant-scoped page where the user picks a trading partner and one or more agreements,
 * previews the claim end dates that would be generated, and submits a generation request. Each
 * agreement selection change fills the shared _claimGeneration criteria, fetches existing claims
 * and combined settings in parallel, then recomputes the prospective end dates that drive the
 * preview and the save-button state. Saving checks for duplicate names and clears criteria fields
 * that do not apply to the chosen frequency. It then sends the generation request, queues
 * calculation for the new claim ids, and navigates to the single claim or to a filtered listing.
 */
using Blazored.FluentValidation;
using ClaimsManagement.Client.Features.Generate.Shared;
using ClaimsManagement.Client.Features.Generate.Shared.Preview;
using ClaimsManagement.Client.Features.Permissions;
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Client.Features.Shared.PartnerPicker;
using ClaimsManagement.Client.Helpers;
using ClaimsManagement.Client.Infrastructure.FeatureFlags;
using ClaimsManagement.Client.Infrastructure.Toast;
using ClaimsManagement.Client.State;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Generate.Shared;
using static ClaimsManagement.Shared.Features.Generate.Shared.GetCustomCalendarsRequest;
using ClaimsManagement.Shared.Features.Shared;
using ClaimsManagement.Shared.Features.Generate.GenerateClaim;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Claims = ClaimsManagement.Languages.Features.GenerateClaim.GenerateClaim;
using General = ClaimsManagement.Languages.General.General;
using Breadcrumbs = ClaimsManagement.Languages.General.Breadcrumbs;
using ClaimsManagement.Shared.Features.Layout.TenantSelection;
using ClaimsManagement.Shared.Features.Permissions;
using GetExistingClaimsRequest = ClaimsManagement.Shared.Features.Generate.GenerateClaim.GetExistingClaimsRequest;

namespace ClaimsManagement.Client.Features.Generate.GenerateClaim;

[Route("/{TenantIdentifier}/generate")]
[Authorize]
public partial class GenerateClaim
{
    /// <summary>
    /// While this is null, OnParametersSetAsync does nothing, so the page stays in its initial
    /// loading state.
    /// </summary>
    [CascadingParameter] TenantSettingMapping? ActiveTenant { get; set; }

    [Parameter]
    public string TenantIdentifier { get; set; } = null!;

    [Inject] private BreadcrumbsState BreadcrumbsState { get; set; } = null!;
    [Inject] private IFeatureFlagService FeatureFlagService { get; set; } = null!;
    [Inject] private IPermissionsService PermissionsService { get; set; } = null!;
    [Inject] private NavigationManager NavManager { get; set; } = null!;
    [Inject] private IMediator Mediator { get; set; } = null!;
    [Inject] private EnableToastService ToastService { get; set; } = null!;

    private string SaveMessage => _isSaving ? General.Saving : General.Save;

    private Dictionary<string, Agreement> _agreements = [];
    /// <summary>
    /// A single criteria instance shared by every handler: agreement changes, frequency handling
    /// and saving each overwrite its properties, and the whole object is what gets sent to the
    /// server.
    /// </summary>
    private readonly ClaimGenerationCriteria _claimGeneration =
        ClaimGenerationCriteria.DefaultClaimGenerationCriteria;

    private readonly Dictionary<string, GenerationFrequency> _frequencies = EnumHelpers.GetAsDictionary<GenerationFrequency>();
        
    /// <summary>
    /// Null until agreements are selected and set back to null when the partner is cleared, which
    /// is why the methods below check it for null before use.
    /// </summary>
    private Agreement[] _selectedAgreements = null!; 
    private Guid? _selectedTradingPartner;
    private CustomCalendar[] _customCalendars = [];
    private CustomCalendar[] _filteredCustomCalendars = [];
    private Guid? _selectedCustomCalendar;
    private bool _isInitiallyLoading = true;
    private bool _isSaving;
    private bool _isLoadingAgreements;
    private bool _validAgreementsSelection;
    /// <summary>
    /// Holds the id of the first non-null tenant seen, so a later tenant switch can be detected.
    /// </summary>
    private Guid? _cachedTenantKey;
    private DateOnly? _latestClaimEndDate;
    private DateOnly[] _prospectiveEndDates = [];
    /// <summary>
    /// Null means existing claims have not been loaded, and an empty array means none exist; the
    /// preview and MultipleAgreementsWithoutClaims depend on that difference.
    /// </summary>
    private ExistingItem[]? _existingClaims = null!;
    private bool _allClaimsGenerated;

    private bool SaveButtonDisabled =>
        _isSaving
        || !_agreements.Any()
        || !CanGenerateClaims;

    /// <summary>
    /// One valid agreement can always be generated; several are allowed only once they are known to
    /// have no existing claims, so two agreements with one existing claim leave saving disabled.
    /// </summary>
    private bool CanGenerateClaims => _selectedAgreements is { Length: > 0 } && _validAgreementsSelection
        && (_selectedAgreements.Length == 1 || MultipleAgreementsWithoutClaims);

    private bool MultipleAgreementsWithoutClaims =>
        _selectedAgreements.Length > 1 && _existingClaims is not null && !_existingClaims.Any();

    protected override async Task OnInitializedAsync()
    {
        var customCalendarsResult = await Mediator.Send(new GetCustomCalendarsRequest());
        // A failed request or null payload gives an empty array, so the calendar filtering later
        // runs over nothing instead of failing.
        _customCalendars = customCalendarsResult.IsSuccess && customCalendarsResult.Payload is not null
            ? customCalendarsResult.Payload
            : [];
    }

    protected override async Task OnParametersSetAsync()
    {
        if (ActiveTenant is not null)
        {
            _cachedTenantKey ??= ActiveTenant.Id;

            // On a tenant switch this starts navigation to the listing, but the rest of the method
            // still runs.
            if (ActiveTenant.Id != _cachedTenantKey.Value)
            {
                NavigateToListing();
            }

            await GetPermissions();

            BreadcrumbsState.SetCurrentPage(Breadcrumbs.Generation, Breadcrumbs.Claims);

            _isInitiallyLoading = false;
        }
    }

    private async Task GetPermissions()
    {
        var permissions = await PermissionsService.GetPermissionsForTenant(ActiveTenant);

        // A null permissions object does not redirect; only a loaded permission set lacking claims
        // write access, or a collaborator user type, sends the user home.
        if (permissions is not null && (!permissions.HasClaimsWritePermission || permissions.UserType == UserType.Collaborator))
        {
            NavigateToHomePage();
        }
    }

    private async Task OnAgreementsChanged(string[] selectedAgreements)
    {
        _isLoadingAgreements = true;
        // Keys that are not in _agreements are dropped, so only known agreements reach the
        // criteria.
        _selectedAgreements = _agreements
            .Where(a => selectedAgreements.Contains(a.Key))
            .Select(a => a.Value).ToArray();
            
        // The ids are stored before validation, so the criteria follow the selection even when it
        // is invalid.
        _claimGeneration.AgreementIds = selectedAgreements;

        // An invalid selection fetches nothing, so the previous preview and existing-claim data
        // remain.
        if (!AgreementSelectionIsValid(selectedAgreements))
        {
            return;
        }

        // For agreements running Jan 1 to Jun 30 and Mar 1 to Dec 31 this gives Jan 1 and Dec 31.
        _claimGeneration.EarliestStartDate = _selectedAgreements.Min(a => a.StartDate);
        _claimGeneration.OneOffEndDate = _selectedAgreements.Max(a => a.EndDate);

        Task<Result<GetExistingClaimsRequest.PreExistingClaim[]>> existingClaimsTask =
            Mediator.Send(new GetExistingClaimsRequest(selectedAgreements));
        Task<Result<ClaimGenerationSettings>> settingsTask =
            Mediator.Send(new GetSettingsCombinationForAgreementsRequest(
                _selectedTradingPartner!.Value,
                _selectedAgreements.Select(a => a.Id).ToArray(), true));

        // Both requests run at the same time; the awaits below only unwrap tasks that have already
        // completed.
        await Task.WhenAll(existingClaimsTask, settingsTask);

        var existingClaimsResult = await existingClaimsTask;
        var result = await settingsTask;

        if (existingClaimsResult.IsSuccess)
        {
            _existingClaims = existingClaimsResult.Payload
                .Select(c => new ExistingItem(c.Id, c.EndDate, c.Value, c.ClaimName, c.AgreementName, c.CurrencySymbol))
                .ToArray(); ;
            // The latest end date is taken from the first returned claim, and it is null when
            // there are none.
            _latestClaimEndDate = !existingClaimsResult.Payload.Any()
                ? null
                : existingClaimsResult.Payload[0].EndDate;
        }
        else
        {
            // On failure _existingClaims keeps its previous value.
            ToastService.RaiseError(Claims.UnableToRetrieveExistingClaimsForAgreement);
        }

        if (result.IsSuccess)
        {
            // HandleArgumentsChanges reads SelectedFrequency, so it must be set first.
            SelectedFrequency = (int)result.Payload!.Frequency;
            HandleArgumentsChanges();
            _claimGeneration.GracePeriod = result.Payload.GracePeriod;
        }

        // Also runs when the settings request failed, so the preview still reflects the freshly
        // loaded existing claims.
        DetermineProspectiveEndDates();

        _isLoadingAgreements = false;
    }

    /// <summary>
    /// A selection is valid when every agreement shares one currency, or when each one has an empty
    /// code or the tenant default; with a USD default, USD plus an empty code passes but USD plus
    /// EUR fails. The early false return leaves _validAgreementsSelection unchanged.
    /// </summary>
    private bool AgreementSelectionIsValid(string[] selectedAgreements)
    {
        if (_selectedAgreements is null
            || !_selectedAgreements.Any()
            || !selectedAgreements.Any())
        {
            return false;
        }

        var firstCurrency = _selectedAgreements.First().CurrencyCode;

        if (_selectedAgreements.All(a => a.CurrencyCode == firstCurrency))
        {
            _validAgreementsSelection = true;
            return true;
        }

        // The && binds tighter than ||, so each agreement passes with an empty code or a code
        // matching a non-null tenant default.
        if (_selectedAgreements.All(a => a.CurrencyCode == string.Empty
                                         || ActiveTenant?.DefaultCurrency != null
                                         && a.CurrencyCode == ActiveTenant.DefaultCurrency.Code))
        {
            _validAgreementsSelection = true;
            return true;
        }

        _validAgreementsSelection = false;
        return false;
    }

    private void OnTradingPartnerChange(Guid partnerId)
    {
        // This only records the partner; the agreement list arrives through
        // HandleInitialAgreementChanged.
        _selectedTradingPartner = partnerId;
    }

    private void OnTradingPartnerCleared()
    {
        _agreements.Clear();
        _selectedTradingPartner = null;

        ResetSelectedAgreementsAndPreviewData();
    }

    private void ResetSelectedAgreementsAndPreviewData()
    {
        // The existing claims and the criteria object are not touched here.
        _selectedAgreements = null!;
        _prospectiveEndDates = [];
        _allClaimsGenerated = false;
    }

    private void NavigateToListing()
    {
        NavManager.NavigateTo($"/{TenantIdentifier}/claims-listing");
    }

    private void NavigateToFilteredListing()
    {
        // The claim name is followed by an underscore in the name filter.
        NavManager.NavigateTo($"/{TenantIdentifier}/claims-listing?partnerId={_selectedTradingPartner}&name={_claimGeneration.Name}_");
    }

    private void NavigateToHomePage()
    {
        NavManager.NavigateTo($"/{TenantIdentifier}");
    }

    private async Task GenerateClaims()
    {
        // Trimming first means the duplicate check and the generation request see the same name.
        _claimGeneration.Name = _claimGeneration.Name.Trim();
        _claimGeneration.TradingPartnerId = _selectedTradingPartner!.Value;

        Result<bool> duplicateNames = await Mediator.Send(new CheckDuplicateClaimNamesOnGenerateRequest(_claimGeneration));

        // When the duplicate check errors, only a toast is shown and nothing is generated.
        if (duplicateNames.IsError)
        {
            ToastService.RaiseError(General.ClaimNameValidationErrorMessage);
        }
        else if (duplicateNames.Payload == false)
        {
            await ProcessClaimGeneration();
        }
        else
        {
            _isSaving = false;
            ToastService.RaiseWarning(Claims.ClaimNameExistsMessage);
        }
    }

    private void SendSuccessMessage(bool isMoreThanOne)
    {
        ToastService.RaiseSuccess(isMoreThanOne ? Claims.ClaimsGeneratedMessage: Claims.ClaimGeneratedMessage);
    }

    private async Task ProcessClaimGeneration()
    {
        _isSaving = true;
        _claimGeneration.LatestClaimEndDate = _latestClaimEndDate;
        _claimGeneration.TradingPartnerId = _selectedTradingPartner!.Value;
        // Only OneOff keeps the start and end dates, and only custom-calendar frequency keeps a
        // calendar id.
        if (_claimGeneration.Frequency != GenerationFrequency.OneOff)
        {
            _claimGeneration.EarliestStartDate = null;
            _claimGeneration.OneOffEndDate = null;
        }
        if (_claimGeneration.Frequency != GenerationFrequency.UseCustomCalendar)
        {
            _claimGeneration.CalendarId = null;
        }

        var generationResult = await GenerateClaimsForMultipleAgreements();
        // A null result means generation was skipped and an information toast was already shown.
        if (generationResult == null)
        {
            _isSaving = false;
            return;
        }

        if (generationResult.Value.IsSuccess)
        {
            var newClaimIds = generationResult.Value.Payload;
            _isSaving = false;

            // The success toast comes before queueing, and a queueing failure still leads to
            // navigation.
            SendSuccessMessage(newClaimIds.Count > 1);

            var queueResult = await Mediator.Send(new UploadCalculationRequest(newClaimIds, true));
            if (queueResult.IsError)
            {
                ToastService.RaiseError(Claims.ErrorQueueingCalculation);
            }

            NavigateToListingFollowingClaimGeneration(newClaimIds);
        }
        else
        {
            _isSaving = false;
            ToastService.RaiseError(Claims.UnableToGenerateClaimMessage);
            NavigateToListing();
        }
    }

    private void NavigateToListingFollowingClaimGeneration(List<Guid> claimIds)
    {
        // Exactly one new claim opens that claim; any other count opens the listing filtered by
        // partner and name.
        if (claimIds.Count == 1)
        {
            NavManager.NavigateTo($"/{TenantIdentifier}/claim/{claimIds.Single()}");
            return;
        }
        NavigateToFilteredListing();
    }

    private string GetPreviewDisplayName()
    {
        // More than one prospective end date means several claims, so the preview shows the name
        // with a date-pattern suffix.
        if (!string.IsNullOrWhiteSpace(_claimGeneration.Name) && _prospectiveEndDates.Length > 1 && !_allClaimsGenerated)
        {
            return " ·  " + _claimGeneration.Name + "_YYYY-MM-DD";
        }

        if (!string.IsNullOrWhiteSpace(_claimGeneration.Name) && !_allClaimsGenerated)
        {
            return " ·  " + _claimGeneration.Name;
        }

        return string.Empty;
    }

    private async Task<Result<List<Guid>>?> GenerateClaimsForMultipleAgreements()
    {
        if (_latestClaimEndDate != null && _selectedAgreements != null)
        {
            var agreementsMaxEndDate = _selectedAgreements.Max(a => a.EndDate);
            // With the latest claim ending Dec 31 and the agreements also ending Dec 31 on a
            // monthly frequency, no request is sent; OneOff bypasses this check.
            if (_latestClaimEndDate >= agreementsMaxEndDate && !SelectedFrequencyIsOneOff)
            {
                ToastService.RaiseInformation(Claims.AllClaimsExistForAgreement);
                return null;
            }
        }

        var result = await Mediator.Send(new GenerateClaimsRequest(_claimGeneration));
        return result;
    }

    private void HandleArgumentsChanges()
    {
        _claimGeneration.Frequency = (GenerationFrequency)SelectedFrequency;

        var minStartDate = _selectedAgreements!.Min(a => a.StartDate);
        var maxEndDate = _selectedAgreements!.Max(a => a.EndDate);

        // A calendar is kept if it starts inside the agreements' range or is already running at
        // the earliest start; for agreements running Mar 1 to Dec 31, a Jan 1 to Feb 28 calendar
        // is excluded and a Jan 1 to Jun 30 calendar is kept.
        _filteredCustomCalendars = _customCalendars.Where(c =>
            (c.StartDate >= minStartDate && c.StartDate <= maxEndDate)
            || (c.StartDate <= minStartDate && c.EndDate >= minStartDate)).ToArray();

        if (SelectedFrequencyIsCustomCalendar)
        {
            // An existing choice is kept, and otherwise the first filtered calendar is used, or
            // null when none match.
            _selectedCustomCalendar ??= _filteredCustomCalendars.FirstOrDefault()?.Id;
        }
        if (!SelectedFrequencyIsCustomCalendar)
        {
            _selectedCustomCalendar = null;
        }
        _claimGeneration.CalendarId = _selectedCustomCalendar;

        DetermineProspectiveEndDates();
    }

    private bool SelectedFrequencyIsOneOff => _claimGeneration.Frequency == GenerationFrequency.OneOff;
    private bool SelectedFrequencyIsCustomCalendar => _claimGeneration.Frequency == GenerationFrequency.UseCustomCalendar;
    /// <summary>
    /// This is always true for non-calendar frequencies; with a custom calendar, some prospective
    /// end date must reach the agreements' latest end date.
    /// </summary>
    private bool AgreementsFullyCoveredBySelection => !SelectedFrequencyIsCustomCalendar
                                                      || _selectedAgreements != null 
                                                      && _prospectiveEndDates.Any(d => d >= _selectedAgreements.Max(a => a.EndDate));

    private int SelectedFrequency { get; set; }

    private void DetermineProspectiveEndDates()
    {
        // Without loaded existing claims no preview is built, even when agreements are selected.
        if (_selectedAgreements is null || !_selectedAgreements.Any() || _existingClaims is null)
        {
            _prospectiveEndDates = [];
            return;
        }

        var firstStartDate = _selectedAgreements.Min(a => a.StartDate);
        var lastEndDate = _selectedAgreements.Max(a => a.EndDate);

        DateOnly? latestClaimEndDate = null;

        if (_existingClaims.Any())
        {
            // Sorting by end date makes Last the latest claim.
            _existingClaims = _existingClaims
                .OrderBy(d => d.EndDate)
                .ToArray();

            latestClaimEndDate = _existingClaims.Last().EndDate;

            // For example, a latest claim ending Dec 31 against agreements ending Dec 31 marks
            // everything as generated and empties the preview.
            _allClaimsGenerated = latestClaimEndDate >= lastEndDate;
        }
        else
        {
            _allClaimsGenerated = false;
        }

        // Calendar end dates are looked up in the full calendar list by the criteria's calendar
        // id, and null is passed when that id has no match.
        _prospectiveEndDates = _allClaimsGenerated
            ? [] 
            : ClaimAndSettlementDateHelper.GetEndDates(firstStartDate, lastEndDate, _claimGeneration.Frequency, 
                latestClaimEndDate, _selectedAgreements, _claimGeneration.OneOffEndDate, 
                _customCalendars.FirstOrDefault(c => c.Id == _claimGeneration.CalendarId)?.EndDates)
                .ToArray();
    }

    private void HandleInitialAgreementChanged(Agreement[] agreements)
    {
        // Keyed by agreement Id, the same keys OnAgreementsChanged uses to resolve the selected
        // ids.
        _agreements = agreements.ToDictionary(k => k.Id, v => v);
    }
}
