/*
 * Modal form that collects a label and end date, plus a start date and template in template mode,
 * and passes them to the parent as an AddPeriodsSelection. UseTemplate chooses between the bulk
 * validation path and the single-period path. OnParametersSet seeds the start date, SavePressed
 * validates and awaits AddPeriodsAction, and CloseModal then hides the modal, reports this through
 * EnabledChanged and clears every field.
 */
using ClaimsManagement.Client.Infrastructure.Toast;
using ClaimsManagement.Shared.Features.CustomCalendars.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using ClaimsManagement.Client.Helpers;
using static ClaimsManagement.Languages.Features.CustomCalendars.CustomCalendars;
using static ClaimsManagement.Languages.General.General;

namespace ClaimsManagement.Client.Features.CustomCalendars.Shared;

[Authorize]
public partial class AddPeriodsModal
{
    [Parameter, EditorRequired] public bool UseTemplate { get; set; }
    [Parameter, EditorRequired] public bool Enabled { get; set; }
    [Parameter, EditorRequired] public EventCallback<AddPeriodsSelection> AddPeriodsAction { get; set; }
    [Parameter, EditorRequired] public string Heading { get; set; } = string.Empty;
    [Parameter, EditorRequired] public string Description { get; set; } = string.Empty;
    [Parameter, EditorRequired] public CustomCalendar Calendar { get; set; } = new();
    [Parameter] public EventCallback<bool> EnabledChanged { get; set; }
    
    private string _label = string.Empty;
    private DateOnly? _endDate;
    private DateOnly? _startDate;
    /// <summary>
    /// Cast to CalendarTemplate when saving; its integer value is also used as a year count in the
    /// bulk ten-year check.
    /// </summary>
    private int _selectedTemplate;
    private readonly Dictionary<string, CalendarTemplate> _templates = EnumHelpers.GetAsDictionary<CalendarTemplate>();
    private bool _isSaving;
    /// <summary>
    /// While a save is running, the button is disabled and its caption switches from Add to Adding.
    /// </summary>
    private bool SaveDisabled => _isSaving;
    private string ConfirmMessage => _isSaving ? Adding : Add;
    [Inject] private EnableToastService ToastService { get; set; } = default!;

    protected override void OnParametersSet()
    {
        // Runs on every parameter update: the day after the latest period end, or the calendar's
        // start date when there are no periods, e.g. latest end 2025-03-31 gives 2025-04-01.
        _startDate = Calendar.Periods.Count > 0 ? Calendar.Periods.Max(p => p.EndDate).AddDays(1) : Calendar.StartDate;
    }

    private async Task SavePressed()
    {
        _isSaving = true;
        // Each validator returns the first failing message or null; on failure a warning toast is
        // shown and the flag is cleared so the user can retry.
        var validationError = UseTemplate ? ValidateBulkAddPeriodsForm() : ValidateAddPeriodForm();
        if (validationError != null)
        {
            ToastService.RaiseWarning(validationError);
            _isSaving = false;
            return;
        }

        // Both validators reject a null end date, so it has a value here; template and start date
        // are only sent in template mode.
        await AddPeriodsAction.InvokeAsync(new AddPeriodsSelection(_label, _endDate!.Value,
            UseTemplate ? (CalendarTemplate)_selectedTemplate : null, UseTemplate ? _startDate!.Value : null));
        _isSaving = false;
        CloseModal();
    }

    private void CloseModal()
    {
        // Pushing Enabled back through EnabledChanged lets a two-way bound parent see the modal
        // close.
        Enabled = false;
        if (EnabledChanged.HasDelegate)
        {
            EnabledChanged.InvokeAsync(Enabled);
        }

        ResetFields();
        StateHasChanged();
    }

    private void ResetFields()
    {
        _label = string.Empty;
        _endDate = null;
        _startDate = null;
        _selectedTemplate = 0;
    }

    private string? ValidateBulkAddPeriodsForm()
    {
        if (string.IsNullOrWhiteSpace(_label))
        {
            return LabelRequired;
        }

        if (_label.Length > 50)
        {
            return LabelTooLong;
        }

        if (_startDate == null)
        {
            return StartDateRequired;
        }

        if (_endDate == null)
        {
            return EndDateRequired;
        }

        if (_startDate > _endDate)
        {
            return EndDateIsBeforeStartDate;
        }

        if (!CalendarWillBeWithinTenYearLimitIfBulkPeriodsAdded((DateOnly)_startDate))
        {
            return TenYearLimit;
        }

        return null;
    }

    private string? ValidateAddPeriodForm()
    {
        if (string.IsNullOrWhiteSpace(_label))
        {
            return LabelRequired;
        }

        if (_label.Length > 50)
        {
            return LabelTooLong;
        }

        if (_endDate == null)
        {
            return EndDateRequired;
        }

        // When the calendar has no start date, the lifted comparison is false and this check
        // passes.
        if (Calendar.StartDate > _endDate)
        {
            return EndDateIsBeforeStartDate;
        }

        if (Calendar.Periods.Any(p => p.EndDate == _endDate))
        {
            return DuplicateEndDates;
        }

        if (!CalendarWillBeWithinTenYearLimitIfPeriodAdded())
        {
            return TenYearLimit;
        }

        return null;
    }

    private bool CalendarWillBeWithinTenYearLimitIfBulkPeriodsAdded(DateOnly startDate)
    {
        // The bulk range may span at most ten years, and startDate must be no earlier than the
        // latest end minus (10 − template value) years, e.g. latest end 2030-03-31 with template
        // value 2 gives 2022-03-31.
        var isBulkDateEarlierThanTenYearLimit = _endDate <= startDate.AddYears(10);
        var isMinBulkAddedPeriodWithinTenYearLimit = Calendar.Periods.Count == 0 || startDate >= Calendar.Periods.Max(p => p.EndDate).AddYears(_selectedTemplate - 10);
        return isBulkDateEarlierThanTenYearLimit && isMinBulkAddedPeriodWithinTenYearLimit;
    }

    private bool CalendarWillBeWithinTenYearLimitIfPeriodAdded()
    {
        // The end must fall within ten years of the calendar start (if any) and between ten years
        // before the earliest end and ten years after the latest, e.g. ends 2024-01-31…2026-12-31
        // allow 2014-01-31…2036-12-31.
        var isNewPeriodMaxEarlierThanTenYearLimit = Calendar.StartDate == null || _endDate <= Calendar.StartDate.Value.AddYears(10);
        var isMinDateAfterTenYearLimit = Calendar.Periods.Count == 0
            || (_endDate <= Calendar.Periods.Max(p => p.EndDate).AddYears(10)
                && _endDate >= Calendar.Periods.Min(p => p.EndDate).AddYears(-10));
        return isNewPeriodMaxEarlierThanTenYearLimit && isMinDateAfterTenYearLimit;
    }
}
