using ClaimsManagement.Shared.Features.CustomCalendars.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace ClaimsManagement.Client.Features.CustomCalendars.Shared;

/// <summary>
/// Lists a calendar's periods (label, start, end), adds them one at a time or in bulk from a
/// template, and removes the selected ones. After every change it hands the calendar back and
/// reports the latest period end, which the page shows as the calendar's end date.
/// </summary>
[Authorize]
public partial class PeriodsListing
{
    /// <summary>
    /// The 4-4-5 template repeats periods of four, four and five weeks.
    /// </summary>
    private static readonly int[] FourFourFiveWeeks = [4, 4, 5];

    [Parameter] public CustomCalendar Calendar { get; set; } = new();
    [Parameter] public EventCallback<CustomCalendar> CalendarChanged { get; set; }
    [Parameter] public List<CalendarPeriod> SelectedPeriods { get; set; } = new();
    [Parameter] public EventCallback<List<CalendarPeriod>> SelectedPeriodsChanged { get; set; }
    [Parameter] public EventCallback<DateOnly?> EndDateToDisplayChanged { get; set; }

    private bool _addPeriodModalEnabled;
    private bool _bulkAddPeriodsModalEnabled;

    private void OpenAddPeriodModal() => _addPeriodModalEnabled = true;

    private void OpenBulkAddPeriodsModal() => _bulkAddPeriodsModalEnabled = true;

    private async Task OnSelectedPeriodsChanged(List<CalendarPeriod> periods)
    {
        SelectedPeriods = periods;
        await SelectedPeriodsChanged.InvokeAsync(SelectedPeriods);
    }

    /// <summary>
    /// The modal has already validated the selection. A single period is added as given; a
    /// template add cuts the range from StartDate to EndDate into periods labelled with the given
    /// label and their number, e.g. "Q1" to "Q4", and skips any end date the calendar already has.
    /// </summary>
    private async Task AddPeriods(AddPeriodsSelection selection)
    {
        if (selection.Template is null)
        {
            Calendar.Periods.Add(new CalendarPeriod(selection.Label, selection.EndDate));
        }
        else
        {
            var endDates = GetTemplateEndDates(selection.Template.Value, selection.StartDate!.Value, selection.EndDate);

            for (var i = 0; i < endDates.Count; i++)
            {
                if (Calendar.Periods.Any(p => p.EndDate == endDates[i]))
                {
                    continue;
                }

                Calendar.Periods.Add(new CalendarPeriod($"{selection.Label}{i + 1}", endDates[i]));
            }
        }

        await PeriodsChanged();
    }

    private async Task RemoveSelectedPeriods()
    {
        Calendar.Periods.RemoveAll(p => SelectedPeriods.Contains(p));
        SelectedPeriods = new List<CalendarPeriod>();
        await SelectedPeriodsChanged.InvokeAsync(SelectedPeriods);
        await PeriodsChanged();
    }

    /// <summary>
    /// Keeps the periods in end-date order and tells the page about the new calendar and its
    /// latest end date, or null once no period is left.
    /// </summary>
    private async Task PeriodsChanged()
    {
        Calendar.Periods.Sort((a, b) => a.EndDate.CompareTo(b.EndDate));
        await CalendarChanged.InvokeAsync(Calendar);
        await EndDateToDisplayChanged.InvokeAsync(Calendar.Periods.Count > 0 ? Calendar.Periods.Max(p => p.EndDate) : null);
    }

    /// <summary>
    /// A period starts the day after the nearest earlier end date; the first one starts on the
    /// calendar's start date, which may not be set yet.
    /// </summary>
    private DateOnly? GetPeriodStartDate(CalendarPeriod period)
    {
        var priorEndDates = Calendar.Periods.Where(p => p.EndDate < period.EndDate).Select(p => p.EndDate).ToList();
        return priorEndDates.Count == 0 ? Calendar.StartDate : priorEndDates.Max().AddDays(1);
    }

    /// <summary>
    /// Monthly and quarterly periods are counted from the start date, so 1 Jan gives 31 Jan, 28 Feb,
    /// 31 Mar and so on; 4-4-5 periods are counted in weeks. The last period is cut short at the
    /// end date, so the periods always cover the whole range.
    /// </summary>
    private static List<DateOnly> GetTemplateEndDates(CalendarTemplate template, DateOnly startDate, DateOnly endDate)
    {
        var endDates = new List<DateOnly>();
        var periodStart = startDate;

        for (var i = 1; periodStart <= endDate; i++)
        {
            var periodEnd = template switch
            {
                CalendarTemplate.Monthly => startDate.AddMonths(i).AddDays(-1),
                CalendarTemplate.Quarterly => startDate.AddMonths(i * 3).AddDays(-1),
                CalendarTemplate.FourFourFiveCalendar => periodStart.AddDays(FourFourFiveWeeks[(i - 1) % 3] * 7 - 1),
                _ => throw new ArgumentOutOfRangeException(nameof(template)),
            };

            if (periodEnd > endDate)
            {
                periodEnd = endDate;
            }

            endDates.Add(periodEnd);
            periodStart = periodEnd.AddDays(1);
        }

        return endDates;
    }
}
