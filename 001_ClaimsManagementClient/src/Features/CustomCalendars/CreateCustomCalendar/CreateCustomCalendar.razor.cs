/*
 * Code-behind for the Blazor page that creates a custom calendar for a tenant. When parameters
 * arrive, it records the first cascaded tenant's Id and sends the user home if that tenant later
 * changes or if the user is not a tenant or platform administrator. The calendar's start date is
 * kept between ten years before the displayed end date and the earliest period end date. Saving
 * sends an AddCustomCalendarRequest through MediatR, shows a toast with the outcome and, on
 * success, goes to the calendar listing.
 */
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Client.Infrastructure.FeatureFlags;
using ClaimsManagement.Client.Infrastructure.Toast;
using ClaimsManagement.Client.State;
using ClaimsManagement.Languages.Features.CustomCalendars;
using ClaimsManagement.Shared.Features.Permissions;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Breadcrumbs = ClaimsManagement.Languages.General.Breadcrumbs;
using General = ClaimsManagement.Languages.General.General;
using CustomCalendarsText = ClaimsManagement.Languages.Features.CustomCalendars.CustomCalendars;
using ClaimsManagement.Client.Features.Permissions;
using ClaimsManagement.Shared.Features.CustomCalendars.CreateCustomCalendar;
using ClaimsManagement.Shared.Features.CustomCalendars.Shared;
using Microsoft.AspNetCore.Components;

namespace ClaimsManagement.Client.Features.CustomCalendars.CreateCustomCalendar;

[Authorize]
[Route("/{TenantIdentifier}/calendar/create")]
public partial class CreateCustomCalendar
{
    public const string CreateCalendarFormId = "create-calendar-form";
    [Inject] private IPermissionsService PermissionsService { get; set; }
    [Inject] private NavigationManager NavManager { get; set; }
    [Inject] private IFeatureFlagService FeatureFlagService { get; set; }
    [Inject] private EnableToastService ToastService { get; set; }
    [Inject] private IMediator Mediator { get; set; }
    [Inject] private BreadcrumbsState BreadcrumbsState { get; set;  }
    
    [CascadingParameter] 
    private TenantSettingMapping ActiveTenant { get; set; }
	
    [Parameter]
    public string TenantIdentifier { get; set; }
    
    /// <summary>
    /// Holds the first tenant Id seen on this page; a later, different Id means the tenant was
    /// switched.
    /// </summary>
    private Guid? _cachedTenantKey;

    private CustomCalendar _calendar = new();
    
    private List<CalendarPeriod> _selectedPeriods = new();

    private bool _isSaving;

    /// <summary>
    /// Stays disabled until the tenant cascades in and while a save is running, so the calendar
    /// cannot be submitted twice.
    /// </summary>
    private bool SaveButtonDisabled => ActiveTenant == null || _isSaving;

    private string SaveMessage => _isSaving ? General.Saving : General.Save;
    
    private DateOnly? _endDateToDisplay;

    protected override void OnInitialized()
    {
        BreadcrumbsState.SetCurrentPage(Breadcrumbs.CreateCustomCalendar, Breadcrumbs.Config);
    }

    protected override async Task OnParametersSetAsync()
    {
        
        if (ActiveTenant != null)
        {
            // Set only when nothing is cached yet, so later parameter updates compare against the
            // first tenant.
            _cachedTenantKey ??= ActiveTenant.Id;

            if (_cachedTenantKey != ActiveTenant.Id)
            {
                NavigateToHomePage();
                return;
            }
            
            await GetPermissions();
            
        }
    }

    private async Task GetPermissions()
    {
        var permissions = await PermissionsService.GetPermissionsForTenant(ActiveTenant);

        var userType = permissions.UserType;
        
        // Only tenant and platform administrators may stay on this page; everyone else is
        // sent home.
        if (userType is not UserType.TenantAdmin and not UserType.PlatformAdmin)
        {
            NavigateToHomePage();
        }
    }

    private async Task SaveCalendar()
    {
        
        if (ActiveTenant is null)
        {
            return;
        }

        // Set before the await so the button shows the saving text and is disabled during the
        // round trip.
        _isSaving = true;

        var saveRequest = new AddCustomCalendarRequest(_calendar);

        var result = await Mediator.Send(saveRequest);

        if (result.IsSuccess)
        {
            ToastService.RaiseSuccess(CustomCalendarsText.CustomCalendarSavedMessage);
            
            // Navigation runs before `_isSaving` is cleared, so the flag stays set until this
            // method ends.
            NavigateToListing();
        }
        else
        {
            ToastService.RaiseError(result.ErrorPayload);
        }

        _isSaving = false;
    }

    private void ValidateStartDate()
    {
        var maxStartDate = GetMaxStartDate();

        // Example: periods ending 2024-03-31 and 2024-06-30 give a maximum of 2024-03-31, so a
        // start of 2024-05-01 is moved back; the return skips the ten-year check.
        if (maxStartDate != null && _calendar.StartDate > maxStartDate)
        {
            _calendar.StartDate = maxStartDate;
            return;
        }

        // Example: an end date of 2030-12-31 gives an earliest start of 2020-12-31; anything
        // earlier raises a warning and is moved to that date.
        if (_endDateToDisplay != null && _calendar.StartDate < _endDateToDisplay.Value.AddYears(-10))
        {
            ToastService.RaiseWarning(CustomCalendarsText.TenYearLimit);
            _calendar.StartDate = _endDateToDisplay.Value.AddYears(-10);
        }
    }

    private bool CalendarIsWithinTenYearLimit()
    {
        if (_endDateToDisplay != null)
        {
            return _calendar.StartDate > _endDateToDisplay.Value.AddYears(-10);
        }

        // With no end date known, the check fails, which keeps the calendar view hidden.
        return false;
    }

    private void UpdateEndDate(DateOnly? newEndDate)
    {
        _endDateToDisplay = newEndDate;
    }
    
    DateOnly? GetMaxStartDate()
    {
        if (_calendar.Periods.Count > 0)
        {
            // The earliest period end date, because a start date after any period's end is not
            // allowed.
            return _calendar.Periods.Min(p => p.EndDate);
        }

        return null;
    }

    private string GetMaxStartDateAsString()
    {
        var maxStartDate = GetMaxStartDate();
        // Empty when there are no periods; otherwise the date as yyyy-MM-dd text.
        return maxStartDate is null ? string.Empty : maxStartDate.Value.ToString("yyyy-MM-dd");
    }

    private string GetMinStartDateAsString()
    {
        if (_endDateToDisplay is null)
        {
            return string.Empty;
        }

        // Same ten-year lower bound that ValidateStartDate enforces.
        var minStartDate = _endDateToDisplay.Value.AddYears(-10);

        return minStartDate.ToString("yyyy-MM-dd");
    }

    private bool ShowCalendarView()
    {
       return _calendar.StartDate != null && CalendarIsWithinTenYearLimit() && _calendar.Periods.Count > 0;
    }

    private void NavigateToHomePage()
    {
        // forceLoad false keeps navigation on the client instead of reloading the whole page.
        NavManager.NavigateTo($"/{TenantIdentifier}", forceLoad: false);
    }

    private void NavigateToListing()
    {
        NavManager.NavigateTo($"/{TenantIdentifier}/calendars", forceLoad: false);
    }
}
