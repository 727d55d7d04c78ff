/*
 * Blazor page where a user picks a trading partner and one or more of its agreements, chooses a
 * frequency, grace period and either a one-off end date or a custom calendar, previews the
 * settlement end dates, and then submits the generation request. All form inputs write into one
 * shared SettlementGenerationCriteria object, which is the EditForm model and is also the payload
 * of the duplicate-name check and the generation request. Picker callbacks and frequency or
 * calendar changes call HandleArgumentsChanges and DetermineProspectiveEndDates, which recompute
 * the preview data read by the render methods. On submit, GenerateSettlements checks for duplicate
 * names, then ProcessSettlementGeneration trims the criteria to the chosen frequency, sends the
 * request, queues calculation and navigates away. The markup is built by hand with
 * RenderTreeBuilder, and each helper uses a fixed block of sequence numbers that callers leave
 * room for.
 */
using System.Linq.Expressions;
using Blazored.FluentValidation;
using ClaimsManagement.Client.Features.Generate.Shared;
using ClaimsManagement.Client.Features.Generate.Shared.AgreementPicker;
using ClaimsManagement.Client.Features.Generate.Shared.Preview;
using ClaimsManagement.Client.Features.Permissions;
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Client.Features.Shared.PartnerPicker;
using ClaimsManagement.Client.Helpers;
using ClaimsManagement.Client.Infrastructure;
using ClaimsManagement.Client.Infrastructure.FeatureFlags;
using ClaimsManagement.Client.Infrastructure.Toast;
using ClaimsManagement.Client.State;
using ClaimsManagement.Languages.Features.GenerateClaim;
using ClaimsManagement.Languages.General;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Generate.GenerateClaim;
using ClaimsManagement.Shared.Features.Generate.GenerateSettlement;
using ClaimsManagement.Shared.Features.Generate.Shared;
using ClaimsManagement.Shared.Features.Permissions;
using ClaimsManagement.Shared.Features.Shared;
using ClaimsManagement.Shared.Infrastructure.FeatureFlags;
using Enable.Design.Forms;
using Enable.EnumDisplayName;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ClaimsManagement.Client.Features.Generate.GenerateSettlement;

using GenerateClaim = ClaimsManagement.Languages.Features.GenerateClaim.GenerateClaim;

[Authorize]
[Route("/{TenantIdentifier}/generate-settlements")]
public partial class GenerateSettlement : ComponentBase
{
    [Inject] private BreadcrumbsState BreadcrumbsState { get; set; } = null!;
    [Inject] private IFeatureFlagService FeatureFlagService { get; set; } = null!;
    [Inject] private IPermissionsService PermissionsService { get; set; } = null!;
    [Inject] private NavigationManager NavManager { get; set; } = null!;
    [Inject] private IMediator Mediator { get; set; } = null!;
    [Inject] private EnableToastService ToastService { get; set; } = null!;

    /// <summary>
    /// Supplied by an ancestor component, so it can be null on early renders; OnParametersSetAsync
    /// does nothing until it arrives.
    /// </summary>
    [CascadingParameter] private TenantSettingMapping? ActiveTenant { get; set; }
    [Parameter] public string TenantIdentifier { get; set; } = null!;

    /// <summary>
    /// Agreements offered by the agreement picker for the current partner, keyed by agreement Id;
    /// filled by HandleInitialAgreementChanged and emptied when the partner is cleared.
    /// </summary>
    private Dictionary<string, Agreement> _agreements = new();
    /// <summary>
    /// A single criteria instance mutated in place by every input and handler for the whole life of
    /// the page; the reference itself never changes, so the EditForm keeps the same model.
    /// </summary>
    private readonly SettlementGenerationCriteria _settlementGeneration = SettlementGenerationCriteria.DefaultSettlementGenerationCriteria;
    /// <summary>
    /// Frequency options for the select, built once from the enum; each key becomes an option value
    /// and each enum value provides the display text.
    /// </summary>
    private readonly Dictionary<string, GenerationFrequency> _frequencies = EnumHelpers.GetAsDictionary<GenerationFrequency>();
    /// <summary>
    /// Null until the picker reports a selection and reset to null when agreements or the partner
    /// are cleared, so readers guard with null or pattern checks.
    /// </summary>
    private Agreement[] _selectedAgreements = null!;
    private Guid? _selectedTradingPartner;
    private Guid? _selectedCustomCalendar;
    private GetCustomCalendarsRequest.CustomCalendar[] _customCalendars = Array.Empty<GetCustomCalendarsRequest.CustomCalendar>();
    private GetCustomCalendarsRequest.CustomCalendar[] _filteredCustomCalendars = Array.Empty<GetCustomCalendarsRequest.CustomCalendar>();
    private bool _isSaving;
    private bool _isLoadingAgreements;
    private bool _isInitiallyLoading = true;
    private bool _settlementsEnabled;
    private DateOnly[] _prospectiveEndDates = Array.Empty<DateOnly>();
    /// <summary>
    /// Result of the last currency check in AgreementSelectionIsValid; CanGenerateSettlements and
    /// the preview warning both read it.
    /// </summary>
    private bool _validAgreementsSelection;
    /// <summary>
    /// Holds the first tenant Id seen, so a later tenant change can be detected in
    /// OnParametersSetAsync.
    /// </summary>
    private Guid? _cachedTenantKey;
    private DateOnly? _latestSettlementEndDate;
    /// <summary>
    /// Null means existing settlements were never loaded, while an empty array means none exist;
    /// CanGenerateSettlements and DetermineProspectiveEndDates treat the two cases differently.
    /// </summary>
    private ExistingItem[]? _existingSettlements;
    /// <summary>
    /// True when existing settlements already reach the latest end date of the selected agreements;
    /// it hides the preview name and empties the prospective dates.
    /// </summary>
    private bool _allSettlementsGenerated;

    /// <summary>
    /// Reads the settlements flag before anything else, so a disabled tenant is sent to the claims
    /// generation page without loading calendars.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _settlementsEnabled = await FeatureFlagService.IsEnabled(FeatureFlagNames.EnableSettlements);
        
        BreadcrumbsState.SetCurrentPage(Breadcrumbs.Generation, Breadcrumbs.Settlements);
        if (!_settlementsEnabled)
        {
            NavigateToClaimsVersionOfGenerate();
            return;
        }

        // Calendars are loaded once per page instance and later filtered per agreement selection;
        // on any failure or null payload the list stays empty, so the calendar select simply has
        // no options.
        var customCalendarsResult = await Mediator.Send(new GetCustomCalendarsRequest());
        _customCalendars = customCalendarsResult is { IsSuccess: true, Payload: not null } ? customCalendarsResult.Payload : Array.Empty<GetCustomCalendarsRequest.CustomCalendar>();
    }
    
    protected override async Task OnParametersSetAsync()
    {
        if (ActiveTenant == null) return;
        
        // The first call caches the tenant Id through ??=, so the comparison is false; only when a
        // later parameter set brings a different tenant does the page leave for the listing.
        if ((_cachedTenantKey ??= ActiveTenant.Id) != ActiveTenant.Id)
        {
            NavigateToListing();
        }
        
        await GetPermissions();
        
        // Cleared only after permissions are checked, so DisplayOnceLoaded keeps the form hidden
        // until then.
        _isInitiallyLoading = false;
    }
    
    private async Task GetPermissions()
    {
        var permissions = await PermissionsService.GetPermissionsForTenant(ActiveTenant!);
        
        // Null permissions leave the user on the page. Only a known lack of write permission, or a
        // collaborator user, redirects home.
        if (permissions is not null && (!permissions.HasSettlementsWritePermission || permissions.UserType is UserType.Collaborator))
        {
            NavigateToHomePage();
        }
    }

    /// <summary>
    /// Handles a new agreement selection from the picker: it stores the matching Agreement objects,
    /// validates currencies, then loads existing settlements and the partner's default settings in
    /// parallel before recomputing the preview.
    /// </summary>
    private async Task OnAgreementsChanged(string[] selectedAgreements)
    {
        _isLoadingAgreements = true;
        // Maps the picker's string keys back to Agreement objects through _agreements; keys not in
        // the dictionary are dropped.
        _selectedAgreements = _agreements.Where(a => selectedAgreements.Contains(a.Key)).Select(a => a.Value).ToArray();
        _settlementGeneration.AgreementIds = selectedAgreements;

        // An invalid selection stops here, before any request is sent, so the existing settlements
        // and prospective dates from the previous selection stay in place.
        if (!AgreementSelectionIsValid(selectedAgreements))
        {
            return;
        }
        
        // Defaults for the one-off inputs: the earliest start and latest end across the selection,
        // e.g. agreements running March to June and May to September give March and September.
        _settlementGeneration.EarliestStartDate = _selectedAgreements.Min(a => a.StartDate);
        
        _settlementGeneration.OneOffEndDate = _selectedAgreements.Max(a => a.EndDate);
        
        var existingSettlementsTask = Mediator.Send(new GetExistingSettlementsRequest(selectedAgreements));
        // Needs a partner to be selected, because .Value is read from the nullable Guid.
        var settingsTask = Mediator.Send(new GetSettingsCombinationForAgreementsRequest(_selectedTradingPartner.Value, _selectedAgreements.Select(a => a.Id).ToArray(), false));
        
        // Both requests run at the same time; their results are read only after both finish.
        await Task.WhenAll(existingSettlementsTask, settingsTask);
        
        if (existingSettlementsTask.Result.IsSuccess)
        {
            _existingSettlements = existingSettlementsTask.Result.Payload.Select(p=> {
                return new ExistingItem(p.Id, p.EndDate, p.Value, p.ClaimName, p.AgreementName, p.CurrencySymbol);
            }).ToArray();
            // The first returned item's end date is kept as the latest settlement end date, and it
            // is later copied into the criteria and used to decide that all settlements already
            // exist.
            _latestSettlementEndDate = existingSettlementsTask.Result.Payload is { Length: > 0 } ? existingSettlementsTask.Result.Payload[0].EndDate : null;
        }
        else
        {
            ToastService.RaiseError(GenerateClaim.UnableToRetrieveExistingSettlementsForAgreement);
        }
        
        if (settingsTask.Result.IsSuccess)
        {
            // Applies the settings' frequency to the select, then HandleArgumentsChanges pushes it
            // into the criteria and refilters calendars; the grace period is set afterwards
            // because HandleArgumentsChanges does not read it.
            SelectedFrequency = (int)settingsTask.Result.Payload.Frequency;
            HandleArgumentsChanges();
            _settlementGeneration.GracePeriod = settingsTask.Result.Payload.GracePeriod;
        }
        
        // Runs again after existing settlements are stored, because the run inside
        // HandleArgumentsChanges may have happened without them or with a failed settings request.
        DetermineProspectiveEndDates();
        
        _isLoadingAgreements = false;
    }

    /// <summary>
    /// Valid when every selected agreement shares one currency code, or when each code is either
    /// empty or equal to the tenant's default currency code. With a default of GBP, GBP+GBP passes
    /// the first test, ""+GBP passes the second, and GBP+EUR fails both.
    /// </summary>
    private bool AgreementSelectionIsValid(string[] selectedAgreements)
    {
        // A null or empty selection returns false without updating _validAgreementsSelection.
        if (_selectedAgreements is null || !_selectedAgreements.Any() || !selectedAgreements.Any()) return false;
        var firstCurrency = _selectedAgreements.First().CurrencyCode;
        if (_selectedAgreements.All(a => a.CurrencyCode == firstCurrency))
        {
            _validAgreementsSelection = true;
            return true;
        }
        
        if (_selectedAgreements.All(a => a.CurrencyCode == string.Empty || (ActiveTenant?.DefaultCurrency != null && a.CurrencyCode == ActiveTenant.DefaultCurrency.Code)))
        {
            _validAgreementsSelection = true;
            return true;
        }

        _validAgreementsSelection = false;
        return false;
    }

    private void OnTradingPartnerChange(Guid partnerId)
    {
        _selectedTradingPartner = partnerId;
    }

    /// <summary>
    /// Clearing the partner also empties the agreement dictionary, so TradingPartnerHasNoAgreements
    /// and SaveButtonDisabled reflect that no partner is chosen.
    /// </summary>
    private void OnTradingPartnerCleared()
    {
        _agreements.Clear();
        _selectedTradingPartner = null;
        ResetSelectedAgreementsAndPreviewData();
    }
    
    /// <summary>
    /// Also the picker's OnAgreementsCleared callback; _existingSettlements is left as it is, and
    /// only the selection and preview dates are reset.
    /// </summary>
    private void ResetSelectedAgreementsAndPreviewData()
    {
        _selectedAgreements = null!;
        _prospectiveEndDates = Array.Empty<DateOnly>();
        _allSettlementsGenerated = false;
    }

    private void NavigateToListing()
    {
        NavManager.NavigateTo($"/{TenantIdentifier}/settlements-listing");
    }
    
    private void NavigateToFilteredListing()
    {
        // The name is followed by an underscore, matching the Name_YYYY-MM-DD form the preview
        // shows when more than one end date is planned.
        NavManager.NavigateTo($"/{TenantIdentifier}/settlements-listing?partnerId={_selectedTradingPartner}&name={_settlementGeneration.Name}_");
    }

    private void NavigateToClaimsVersionOfGenerate()
    {
        NavManager.NavigateTo($"/{TenantIdentifier}/generate");
    }
    
    private void NavigateToHomePage()
    {
        NavManager.NavigateTo($"/{TenantIdentifier}");
    }

    /// <summary>
    /// Runs from EditForm.OnValidSubmit, so validation has already passed. The trimmed name is
    /// written back into the criteria before the duplicate check, so the check and the generation
    /// request both see the same value.
    /// </summary>
    private async Task GenerateSettlements()
    {
        _settlementGeneration.Name = _settlementGeneration.Name.Trim();
        _settlementGeneration.TradingPartnerId = _selectedTradingPartner!.Value;
        
        var response = await Mediator.Send(new CheckDuplicateSettlementNamesOnGenerateRequest(_settlementGeneration));

        // The payload is true when the name is already taken; only a successful response with
        // false continues to generation.
        if (response.IsError)
        {
            ToastService.RaiseError(General.SettlementNameValidationErrorMessage);
        }
        else if (!response.Payload)
        {
            await ProcessSettlementGeneration();
        }
        else
        {
            _isSaving = false;
            ToastService.RaiseWarning(GenerateClaim.SettlementNameExistsMessage);
        }
    }

    private void SendSuccessMessage(bool isMoreThanOne)
    {
        ToastService.RaiseSuccess(isMoreThanOne
            ? GenerateClaim.SettlementsGeneratedMessage
            : GenerateClaim.SettlementGeneratedMessage);
    }
    
    private async Task ProcessSettlementGeneration()
    {
        // Sets the saving flag, which switches the button text and disables it while the request
        // runs.
        _isSaving = true;
        
        _settlementGeneration.LatestSettlementEndDate = _latestSettlementEndDate;
        _settlementGeneration.TradingPartnerId  = _selectedTradingPartner!.Value;
        
        // Only one-off generation uses the start and end dates, and only custom-calendar
        // generation uses the calendar id, so the fields that do not apply are cleared before
        // sending.
        if (_settlementGeneration.Frequency != GenerationFrequency.OneOff)
        {
            _settlementGeneration.EarliestStartDate = null;
            _settlementGeneration.OneOffEndDate = null;
        }

        if (_settlementGeneration.Frequency != GenerationFrequency.UseCustomCalendar)
        {
            _settlementGeneration.CalendarId = null;
        }

        var result = await GenerateSettlementsForMultipleAgreements();
        // Null means generation was skipped because settlements already cover the agreements; the
        // user has already been told, so the flag is reset and nothing else happens.
        if (result is null)
        {
            _isSaving = false;
            return;
        }
        
        if (result.Value.IsSuccess)
        {
            var newSettlementIds = result.Value.Payload;
            _isSaving = false;
            SendSuccessMessage(newSettlementIds.Count > 1);
            
            // Calculation is queued for the new ids; a queueing error is only reported, and
            // navigation still follows.
            var response = await Mediator.Send(new UploadCalculationRequest(newSettlementIds, false));
            if (response.IsError)
            {
                ToastService.RaiseError(GenerateClaim.ErrorQueueingCalculation);
            }
            
            NavigateToListingFollowingSettlementGeneration(newSettlementIds);
        }
        else
        {
            _isSaving = false;
            ToastService.RaiseError(GenerateClaim.UnableToGenerateSettlementMessage);
            // On a failed generation the page shows an error and returns to the unfiltered
            // listing.
            NavigateToListing();
        }
    }
    
    /// <summary>
    /// Exactly one id opens that settlement's own page; any other count, zero included, goes to the
    /// partner and name filtered listing.
    /// </summary>
    private void NavigateToListingFollowingSettlementGeneration(List<Guid> settlementIds)
    {
        if (settlementIds.Count == 1)
        {
            var settlementId = settlementIds.Single();
            NavManager.NavigateTo($"/{TenantIdentifier}/settlement/{settlementId}");
        }
        else
        {
            NavigateToFilteredListing();
        }
    }
    
    /// <summary>
    /// Text appended to the preview heading. With name "Q" and three prospective dates it returns "
    /// ·  Q_YYYY-MM-DD"; with one date it returns " ·  Q"; with a blank name or everything already
    /// generated it returns empty.
    /// </summary>
    private string GetPreviewDisplayName()
    {
        if (!string.IsNullOrWhiteSpace(_settlementGeneration.Name) && _prospectiveEndDates.Length > 1 && !_allSettlementsGenerated)
        {
            return " ·  " + _settlementGeneration.Name + "_YYYY-MM-DD";
        }
        
        if(!string.IsNullOrWhiteSpace(_settlementGeneration.Name) && !_allSettlementsGenerated)
        {
            return " ·  " + _settlementGeneration.Name;
        }
        
        return string.Empty;
    }

    private async Task<Result<List<Guid>>?> GenerateSettlementsForMultipleAgreements()
    {
        // Generation is skipped when the latest existing settlement ends on or after the latest
        // agreement end date, e.g. existing up to December against agreements ending in November;
        // one-off generation is exempt from this check.
        if (_latestSettlementEndDate != null && _selectedAgreements != null && _latestSettlementEndDate >= _selectedAgreements.Max(a => a.EndDate) && !SelectedFrequencyIsOneOff)
        {
            ToastService.RaiseInformation(GenerateClaim.AllSettlementsExistForAgreement);
            return null;
        }

        var result = await Mediator.Send(new GenerateSettlementsRequest(_settlementGeneration));
        return result;   
    }

    private string SaveMessage => _isSaving ? General.Saving : General.Save;
    /// <summary>
    /// Disabled while saving, when the partner has no agreements, or when the selection cannot be
    /// generated.
    /// </summary>
    private bool SaveButtonDisabled => _isSaving || !_agreements.Any() || !CanGenerateSettlements;
    /// <summary>
    /// A single valid agreement is always allowed; several agreements are allowed only once
    /// existing settlements have loaded and none exist. The &amp;&amp; order means
    /// MultipleAgreementsWithoutSettlements is read only when the selection is non-empty.
    /// </summary>
    private bool CanGenerateSettlements => _selectedAgreements is { Length: > 0 } && _validAgreementsSelection
        && (_selectedAgreements.Length == 1 || MultipleAgreementsWithoutSettlements);
    
    private bool TradingPartnerHasNoAgreements => !_agreements.Any() && _selectedTradingPartner.HasValue;
    private bool DisableAgreementSelection => _selectedTradingPartner == null || TradingPartnerHasNoAgreements;
    private string AgreementsHelpText => DisableAgreementSelection ? GenerateClaim.AgreementsHelpText : string.Empty;

    /// <summary>
    /// Requires _selectedAgreements to be non-null; CanGenerateSettlements ensures that before
    /// reading this.
    /// </summary>
    private bool MultipleAgreementsWithoutSettlements =>  _selectedAgreements.Length > 1 && _existingSettlements != null && !_existingSettlements.Any();

    /// <summary>
    /// Pushes the selected frequency into the criteria, refilters calendars to the agreements' date
    /// span, sets or clears the chosen calendar, and recomputes the preview. It needs a non-empty
    /// _selectedAgreements, because Min and Max throw on an empty sequence.
    /// </summary>
    private void HandleArgumentsChanges()
    {
         _settlementGeneration.Frequency = (GenerationFrequency)SelectedFrequency;

        var minStartDate = _selectedAgreements.Min(a => a.StartDate);
        var maxEndDate = _selectedAgreements.Max(a => a.EndDate);
         
        // Keeps a calendar that starts inside the span, or starts on or before the span and is
        // still running at its start. For agreements from March to October, a calendar from the
        // previous July to June is kept by the second test, and one starting in November is
        // dropped.
        _filteredCustomCalendars = _customCalendars.Where(c => (c.StartDate >= minStartDate && c.StartDate <= maxEndDate) || (c.StartDate <= minStartDate && c.EndDate >= minStartDate)).ToArray();
         
        if (SelectedFrequencyIsCustomCalendar)
        {
            // An existing choice is kept; the first filtered calendar is picked only when none is
            // chosen, and with no filtered calendars the choice stays null.
            _selectedCustomCalendar ??= _filteredCustomCalendars.FirstOrDefault()?.Id;
        }

        if (!SelectedFrequencyIsCustomCalendar)
        {
            _selectedCustomCalendar = null;
        }
        
        _settlementGeneration.CalendarId = _selectedCustomCalendar;
         
        DetermineProspectiveEndDates();
    }

    private bool SelectedFrequencyIsOneOff => _settlementGeneration.Frequency == GenerationFrequency.OneOff;
    private bool SelectedFrequencyIsCustomCalendar => _settlementGeneration.Frequency == GenerationFrequency.UseCustomCalendar;
    /// <summary>
    /// Outside custom-calendar mode this is always true; in that mode at least one prospective date
    /// must reach the latest agreement end date. &amp;&amp; binds tighter than ||, so the null
    /// check applies only to the calendar case.
    /// </summary>
    private bool AgreementsFullyCoveredBySelection => !SelectedFrequencyIsCustomCalendar || _selectedAgreements != null  && _prospectiveEndDates.Any(d => d >= _selectedAgreements.Max(a => a.EndDate));
    
    /// <summary>
    /// The frequency select is bound to int; HandleArgumentsChanges casts it back to
    /// GenerationFrequency.
    /// </summary>
    private int SelectedFrequency { get; set; }

    /// <summary>
    /// Produces the dates shown in the preview. It yields nothing until agreements are selected and
    /// existing settlements have been loaded (even if empty), and nothing when existing settlements
    /// already reach the latest agreement end.
    /// </summary>
    private void DetermineProspectiveEndDates()
    {
        if (_selectedAgreements == null || _selectedAgreements.Length == 0 || _existingSettlements == null)
        {
            _prospectiveEndDates = Array.Empty<DateOnly>();
            return;
        }
        
        var earliestStartDate = _selectedAgreements.Min(a => a.StartDate);
        var latestEndDate = _selectedAgreements.Max(a => a.EndDate);

        DateOnly? latestExistingEndDate = null;

        if (_existingSettlements.Any())
        {
            // Sorts the field itself by end date, so the preview timeline receives the existing
            // items in ascending order and Last() is the latest.
            _existingSettlements = _existingSettlements.OrderBy(d => d.EndDate).ToArray();
            latestExistingEndDate = _existingSettlements.Last().EndDate;
            _allSettlementsGenerated = latestExistingEndDate >= latestEndDate;
        }
        else
        {
            _allSettlementsGenerated = false;
        }

        // The calendar end dates come from the full calendar list by the criteria's CalendarId;
        // when no calendar is set, null is passed.
        _prospectiveEndDates = _allSettlementsGenerated ? Array.Empty<DateOnly>() : ClaimAndSettlementDateHelper.GetEndDates(
                earliestStartDate,
                latestEndDate,
                _settlementGeneration.Frequency,
                latestExistingEndDate,
                _selectedAgreements,
                _settlementGeneration.OneOffEndDate,
                _customCalendars.FirstOrDefault(c => c.Id == _settlementGeneration.CalendarId)?.EndDates).ToArray();
    }
    
    /// <summary>
    /// Called by the picker with the partner's agreements; ToDictionary throws if two agreements
    /// share an Id.
    /// </summary>
    private void HandleInitialAgreementChanged(Agreement[] agreements)
    {
        _agreements = agreements.ToDictionary(k => k.Id, v => v);
    }

    /// <summary>
    /// Sequence numbers are fixed per source position so Blazor can diff renders; gaps such as 5
    /// and 224 leave room for the numbers used inside BuildLoadedContent.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "grow p-8 flex flex-col h-[calc(100%-4rem)]");
        builder.OpenElement(2, "h1");
        builder.AddContent(3, GenerateClaim.SettlementHeader);
        builder.CloseElement();

        // The page body renders only when _isInitiallyLoading is false, which happens after the
        // permission check.
        builder.OpenComponent<DisplayOnceLoaded>(5);
        builder.AddComponentParameter(6, "LoadingWhile", _isInitiallyLoading);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)BuildLoadedContent);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(224, "div");
        builder.AddAttribute(225, "class", "eds-control-region py-4 px-8");

        builder.OpenElement(226, "button");
        builder.AddAttribute(227, "id", "generate-settlement-save-button");
        builder.AddAttribute(228, "class", "eds-button eds-button--prominent");
        // The form attribute ties this button to the EditForm with id addSettlementForm, so
        // although it sits outside the form it still submits it and triggers validation.
        builder.AddAttribute(229, "form", "addSettlementForm");
        builder.AddAttribute(230, "Disabled", SaveButtonDisabled);
        builder.AddAttribute(231, "type", "submit");
        builder.AddAttribute(232, "aria-label", SaveMessage);
        builder.AddContent(233, SaveMessage);
        builder.CloseElement();

        builder.OpenElement(235, "button");
        builder.AddAttribute(236, "class", "eds-button");
        // The cancel button leaves through its click handler to the settlements listing.
        builder.AddAttribute(237, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToListing));
        builder.AddAttribute(238, "type", "submit");
        builder.AddAttribute(239, "aria-label", General.Cancel);
        builder.AddContent(240, General.Cancel);
        builder.CloseElement();

        builder.CloseElement();
    }

    private void BuildLoadedContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "flex flex-row grow h-full");

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "flex-1 w-1/2 pr-8 border-r border-steel-20");
        // The form's model is the shared criteria object; FluentValidationValidator inside the
        // form validates it before OnValidSubmit calls GenerateSettlements.
        builder.OpenComponent<EditForm>(12);
        builder.AddComponentParameter(13, "id", "addSettlementForm");
        builder.AddComponentParameter(14, "class", "eds-stack eds-spacing--4");
        builder.AddComponentParameter(15, "Model", _settlementGeneration);
        builder.AddComponentParameter(16, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, new Func<Task>(GenerateSettlements)));
        builder.AddAttribute(17, "ChildContent", (RenderFragment<EditContext>)(_ => BuildFormFields));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(180, "div");
        builder.AddAttribute(181, "class", "flex-1 w-1/2 pl-8 h-full");
        builder.OpenElement(182, "div");
        builder.AddAttribute(183, "class", "flex flex-row justify-between");
        builder.OpenElement(184, "h2");
        builder.AddAttribute(185, "class", "inline-block mb-3");
        builder.AddContent(186, GenerateClaim.Preview);
        builder.OpenElement(188, "span");
        builder.AddAttribute(189, "class", "text-steel-80 text-md mb-4 max-w-full");
        builder.AddContent(190, GetPreviewDisplayName());
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(192, "div");
        builder.AddAttribute(193, "class", "overflow-y-scroll h-[calc(100%-6.75rem)]");
        // Preview choice: with no selection a setup hint; then a missing one-off end date, then a
        // currency mismatch warning; only a valid selection shows the timeline.
        if (_selectedAgreements is { Length: > 0 })
        {
            if (SelectedFrequencyIsOneOff && !_settlementGeneration.OneOffEndDate.HasValue)
            {
                AddInfoMessage(builder, 194, "info", GenerateClaim.OneOffEndDateIsEmpty);
            }
            else if (!_validAgreementsSelection)
            {
                AddInfoMessage(builder, 200, "warning", GenerateClaim.AgreementsWithDifferentCurrenciesMessageSettlement);
            }
            else
            {
                builder.OpenComponent<PreviewTimelineForMultipleAgreements>(206);
                builder.AddComponentParameter(207, "PreExistingItems", _existingSettlements ?? Array.Empty<ExistingItem>());
                builder.AddComponentParameter(208, "Agreements", _selectedAgreements);
                builder.AddComponentParameter(209, "GracePeriod", _settlementGeneration.GracePeriod);
                builder.AddComponentParameter(210, "LoadingAgreements", _isLoadingAgreements);
                // Full coverage is reported only for recurring frequencies, matching the one-off
                // exemption in GenerateSettlementsForMultipleAgreements.
                builder.AddComponentParameter(211, "AgreementsAlreadyFullyCovered", _allSettlementsGenerated && !SelectedFrequencyIsOneOff);
                builder.AddComponentParameter(212, "ProspectiveEndDates", _prospectiveEndDates);
                builder.AddComponentParameter(213, "TenantIdentifier", TenantIdentifier);
                builder.AddComponentParameter(214, "AgreementsFullyCoveredByCalendarSelection", AgreementsFullyCoveredBySelection);
                builder.AddComponentParameter(215, "SelectedFrequencyIsOneOff", SelectedFrequencyIsOneOff);
                builder.AddComponentParameter(216, "IsSettlementsPreview", true);
                builder.CloseComponent();
            }
        }
        else
        {
            AddInfoMessage(builder, 217, "info", GenerateClaim.SetupSettlementGeneration);
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Form fields bound to the criteria. Frequency, grace period and the frequency-specific inputs
    /// appear only once agreements are selected.
    /// </summary>
    private void BuildFormFields(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentValidationValidator>(18);
        builder.CloseComponent();

        builder.OpenElement(20, "fieldset");
        builder.AddAttribute(21, "class", "eds-fieldset pl-0");
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "eds-grid-form eds-grid--size-65");
        builder.OpenElement(24, "div");

        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "eds-form-group");
        AddLabel(builder, 27, "name", General.Name);
        builder.OpenComponent<InputText>(32);
        builder.AddComponentParameter(33, "class", "eds-input fs-exclude");
        builder.AddComponentParameter(34, "id", "name");
        builder.AddComponentParameter(35, "DisplayName", General.Name);
        builder.AddComponentParameter(36, "Value", _settlementGeneration.Name);
        // Each input writes straight into the criteria; ValueExpression identifies the field for
        // validation messages.
        builder.AddComponentParameter(37, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => _settlementGeneration.Name = value));
        builder.AddComponentParameter(38, "ValueExpression", (Expression<Func<string>>)(() => _settlementGeneration.Name));
        builder.CloseComponent();
        AddValidationMessage(builder, 40, () => _settlementGeneration.Name);
        builder.CloseElement();

        builder.OpenElement(44, "div");
        builder.AddAttribute(45, "class", "eds-form-group fs-exclude");
        AddLabel(builder, 46, "partner-name", General.Partner);
        builder.OpenComponent<PartnerPicker>(51);
        builder.AddComponentParameter(52, "IsMultiSelect", false);
        builder.AddComponentParameter(53, "ShowPartnersInClaimsContext", false);
        builder.AddComponentParameter(54, "ShowPartnersUserHasWriteAccessTo", true);
        builder.AddComponentParameter(55, "OnSingleTradingPartnersSelected", EventCallback.Factory.Create<Guid>(this, new Action<Guid>(OnTradingPartnerChange)));
        builder.AddComponentParameter(56, "OnTradingPartnersCleared", EventCallback.Factory.Create(this, new Action(OnTradingPartnerCleared)));
        builder.AddComponentParameter(57, "Id", "partner-name");
        builder.AddComponentParameter(58, "Appearance", "square");
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(60, "div");
        builder.AddAttribute(61, "class", "eds-form-group fs-exclude");
        AddLabel(builder, 62, "partner-name", General.Agreements);
        builder.OpenComponent<AgreementPicker>(67);
        builder.AddComponentParameter(68, "OnMultipleAgreementsSelected", EventCallback.Factory.Create<string[]>(this, new Func<string[], Task>(OnAgreementsChanged)));
        builder.AddComponentParameter(69, "OnAgreementsCleared", EventCallback.Factory.Create(this, new Action(ResetSelectedAgreementsAndPreviewData)));
        builder.AddComponentParameter(70, "TradingPartnerId", _selectedTradingPartner);
        builder.AddComponentParameter(71, "InitialAgreementsChanged", EventCallback.Factory.Create<Agreement[]>(this, new Action<Agreement[]>(HandleInitialAgreementChanged)));
        builder.AddComponentParameter(72, "IsClaims", false);
        builder.CloseComponent();
        builder.CloseElement();

        // Depends on _selectedAgreements, so clearing agreements hides these fields again.
        if (_selectedAgreements != null && _selectedAgreements.Any())
        {
            builder.OpenElement(73, "div");
            builder.AddAttribute(74, "class", "eds-form-group");
            builder.OpenComponent<Select<int>>(75);
            builder.AddComponentParameter(76, "label", General.Frequency);
            builder.AddComponentParameter(77, "class", "eds-input");
            builder.AddComponentParameter(78, "Name", "frequency");
            builder.AddComponentParameter(79, "SelectedOption", SelectedFrequency);
            builder.AddComponentParameter(80, "Value", SelectedFrequency);
            // Changing frequency reruns HandleArgumentsChanges, which refilters calendars and
            // recomputes the preview.
            builder.AddComponentParameter(81, "ValueChanged", EventCallback.Factory.Create<int>(this, (int value) =>
            {
                SelectedFrequency = value;
                HandleArgumentsChanges();
            }));
            builder.AddComponentParameter(82, "ValueExpression", (Expression<Func<int>>)(() => SelectedFrequency));
            builder.AddAttribute(83, "ChildContent", (RenderFragment)(options =>
            {
                foreach (var frequency in _frequencies)
                {
                    options.OpenElement(84, "option");
                    options.AddAttribute(85, "value", frequency.Key);
                    options.AddContent(86, frequency.Value.GetDisplayName());
                    options.CloseElement();
                }
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(88, "div");
            builder.AddAttribute(89, "class", "eds-form-group");
            AddLabelWithHelpText(builder, 90, "grace-period", General.GracePeriod, General.SettlementGracePeriodHelpText);
            builder.OpenComponent<InputNumber<int>>(102);
            builder.AddComponentParameter(103, "class", "eds-input");
            builder.AddComponentParameter(104, "id", "grace-period");
            builder.AddComponentParameter(105, "Value", _settlementGeneration.GracePeriod);
            // Grace period edits update the criteria only; the preview receives the new value on
            // the next render without recomputing the dates.
            builder.AddComponentParameter(106, "ValueChanged", EventCallback.Factory.Create<int>(this, (int value) => _settlementGeneration.GracePeriod = value));
            builder.AddComponentParameter(107, "ValueExpression", (Expression<Func<int>>)(() => _settlementGeneration.GracePeriod));
            builder.CloseComponent();
            AddValidationMessage(builder, 109, () => _settlementGeneration.GracePeriod);
            builder.CloseElement();

            if (SelectedFrequencyIsOneOff)
            {
                builder.OpenElement(112, "div");
                builder.AddAttribute(113, "class", "eds-form-group");
                AddLabelWithHelpText(builder, 114, "end-date", General.EndDate, GenerateClaim.EndDateHelpText);
                builder.OpenComponent<InputDate<DateOnly?>>(126);
                builder.AddComponentParameter(127, "class", "eds-input");
                builder.AddComponentParameter(128, "id", "end-date");
                builder.AddComponentParameter(129, "DisplayName", General.EndDate);
                builder.AddComponentParameter(130, "Value", _settlementGeneration.OneOffEndDate);
                // A new one-off end date immediately recomputes the prospective dates.
                builder.AddComponentParameter(131, "ValueChanged", EventCallback.Factory.Create<DateOnly?>(this, (DateOnly? value) =>
                {
                    _settlementGeneration.OneOffEndDate = value;
                    DetermineProspectiveEndDates();
                }));
                builder.AddComponentParameter(132, "ValueExpression", (Expression<Func<DateOnly?>>)(() => _settlementGeneration.OneOffEndDate));
                builder.CloseComponent();
                AddValidationMessage(builder, 134, () => _settlementGeneration.OneOffEndDate);
                builder.CloseElement();

                builder.OpenElement(138, "div");
                builder.AddAttribute(139, "class", "eds-form-group");
                AddLabelWithHelpText(builder, 140, "start-date", GenerateClaim.EarliestAgreementStartDate, GenerateClaim.EarliestAgreementStartDateHelpText);
                // Shown read-only with the earliest agreement start date set in
                // OnAgreementsChanged; the user cannot edit it here.
                builder.OpenComponent<InputDate<DateOnly?>>(152);
                builder.AddComponentParameter(153, "class", "eds-input eds-read-only pl-[9px]");
                builder.AddComponentParameter(154, "id", "start-date");
                builder.AddComponentParameter(155, "DisplayName", General.StartDate);
                builder.AddComponentParameter(156, "readonly", "true");
                builder.AddComponentParameter(157, "Value", _settlementGeneration.EarliestStartDate);
                builder.AddComponentParameter(158, "ValueChanged", EventCallback.Factory.Create<DateOnly?>(this, (DateOnly? value) => _settlementGeneration.EarliestStartDate = value));
                builder.AddComponentParameter(159, "ValueExpression", (Expression<Func<DateOnly?>>)(() => _settlementGeneration.EarliestStartDate));
                builder.CloseComponent();
                AddValidationMessage(builder, 161, () => _settlementGeneration.EarliestStartDate);
                builder.CloseElement();
            }
            else if (SelectedFrequencyIsCustomCalendar)
            {
                builder.OpenElement(164, "div");
                builder.AddAttribute(165, "class", "eds-form-group");
                builder.OpenComponent<Select<Guid?>>(166);
                builder.AddComponentParameter(167, "label", General.CustomCalendar);
                builder.AddComponentParameter(168, "class", "eds-input");
                builder.AddComponentParameter(169, "Name", "calendars");
                builder.AddComponentParameter(170, "SelectedOption", _selectedCustomCalendar);
                builder.AddComponentParameter(171, "Value", _selectedCustomCalendar);
                // Picking a calendar reruns HandleArgumentsChanges, which copies it into
                // CalendarId and recomputes the dates.
                builder.AddComponentParameter(172, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, (Guid? value) =>
                {
                    _selectedCustomCalendar = value;
                    HandleArgumentsChanges();
                }));
                builder.AddComponentParameter(173, "ValueExpression", (Expression<Func<Guid?>>)(() => _selectedCustomCalendar));
                builder.AddAttribute(174, "ChildContent", (RenderFragment)(options =>
                {
                    foreach (var calendar in _filteredCustomCalendars)
                    {
                        options.OpenElement(175, "option");
                        options.AddAttribute(176, "id", "calendar-options");
                        options.AddAttribute(177, "value", calendar.Id);
                        options.AddContent(178, calendar.Name);
                        options.CloseElement();
                    }
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Uses sequence numbers sequence to sequence+3, so callers leave four numbers free, e.g. 27 to
    /// 30 before the input at 32.
    /// </summary>
    private static void AddLabel(RenderTreeBuilder builder, int sequence, string forId, string text)
    {
        builder.OpenElement(sequence, "label");
        builder.AddAttribute(sequence + 1, "class", "block eds-input__label");
        builder.AddAttribute(sequence + 2, "for", forId);
        builder.AddContent(sequence + 3, text);
        builder.CloseElement();
    }

    /// <summary>
    /// Uses sequence to sequence+10: the nested AddLabel takes sequence+2 to +5, and the icon and
    /// help span follow. Starting at 90 it ends at 100, so the input after it uses 102.
    /// </summary>
    private static void AddLabelWithHelpText(RenderTreeBuilder builder, int sequence, string forId, string text, string helpText)
    {
        builder.OpenElement(sequence, "div");
        builder.AddAttribute(sequence + 1, "class", "eds-form-group-header");
        AddLabel(builder, sequence + 2, forId, text);
        builder.AddMarkupContent(sequence + 6, "<i class=\"eds-help-icon\" tabindex=\"0\"></i>");
        builder.OpenElement(sequence + 7, "span");
        builder.AddAttribute(sequence + 8, "id", "help-text");
        builder.AddAttribute(sequence + 9, "class", "eds-validation-text");
        builder.AddContent(sequence + 10, helpText);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Uses sequence to sequence+2; the expression must point at a field of the EditForm model for
    /// messages to appear.
    /// </summary>
    private static void AddValidationMessage<TValue>(RenderTreeBuilder builder, int sequence, Expression<Func<TValue>> field)
    {
        builder.OpenComponent<ValidationMessage<TValue>>(sequence);
        builder.AddComponentParameter(sequence + 1, "class", "pt-2");
        builder.AddComponentParameter(sequence + 2, "For", field);
        builder.CloseComponent();
    }

    /// <summary>
    /// Uses sequence to sequence+5, e.g. 194 to 199, so the next message can start at 200.
    /// </summary>
    private static void AddInfoMessage(RenderTreeBuilder builder, int sequence, string status, string message)
    {
        builder.OpenElement(sequence, "div");
        builder.AddAttribute(sequence + 1, "class", "mb-2 3xl:w-10/12 w-11/12");
        builder.OpenElement(sequence + 2, "eds-info-message");
        builder.AddAttribute(sequence + 3, "status", status);
        builder.AddAttribute(sequence + 4, "display", "block");
        builder.AddAttribute(sequence + 5, "message", message);
        builder.CloseElement();
        builder.CloseElement();
    }
}
