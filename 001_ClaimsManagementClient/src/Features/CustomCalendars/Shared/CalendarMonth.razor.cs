/*
 * Lays out one month as a list of Monday-first weeks of CalendarDay cells, rebuilt whenever
 * parameters change. Each date gets CSS classes from the calendar range, the selected periods and
 * PeriodEndDates, where a period runs from the day after the previous end date, or the calendar
 * start, through its own end date.
 */
using ClaimsManagement.Shared.Features.CustomCalendars.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Authorization;

namespace ClaimsManagement.Client.Features.CustomCalendars.Shared;

[Authorize]
public partial class CalendarMonth
{
    [Parameter] public List<DateOnly> PeriodEndDates { get; set; } = new();
    [Parameter] public int Month { get; set; }
    [Parameter] public int Year { get; set; }
    [Parameter] public List<CalendarPeriod> SelectedPeriods { get; set; } = new();
    [Parameter] public DateOnly CalendarStartDate { get; set; }
    [Parameter] public DateOnly CalendarEndDate { get; set; }
    private string _monthName = string.Empty;
    private List<CalendarDay[]> _daysGroupedByWeek = new();

    protected override void OnParametersSet()
    {
        GetCalendarMonth();
    }

    private void GetCalendarMonth()
    {
        _daysGroupedByWeek = new List<CalendarDay[]>();
        var dates = GetDates();
        var week = GetEmptyWeek();
        _monthName = dates.First().ToString("MMMM");
        foreach (var date in dates)
        {
            var isAPeriodEndDate = PeriodEndDates.Contains(date);
            // Sunday (0) maps to slot 6 and Monday–Saturday to slots 0–5; slots before the month's
            // first day stay blank, e.g. a month starting on Wednesday leaves slots 0 and 1 empty.
            week[date.DayOfWeek == 0 ? 6 : (int)date.DayOfWeek - 1] = new CalendarDay(date.Day, GetClassesForDate(date, isAPeriodEndDate), isAPeriodEndDate);

            // A week is closed on each Sunday and on the month's last day, so the final week may
            // end with blank cells.
            if (date.DayOfWeek == 0 || date == dates.Last())
            {
                _daysGroupedByWeek.Add(week);
                week = GetEmptyWeek();
            }
        }
    }

    private List<DateOnly> GetDates()
    {
        return Enumerable.Range(1, DateTime.DaysInMonth(Year, Month))
            .Select(day => new DateOnly(Year, Month, day))
            .ToList();
    }

    private string GetEndDateBorderColorClass(int endDateDay)
    {
        return SelectedPeriods.Any(p => p.EndDate == new DateOnly(Year, Month, endDateDay)) ? "border-green-30" : "border-steel-20";
    }

    private string GetClassesForDate(DateOnly date, bool isAPeriodEndDate)
    {
        if (date < CalendarStartDate || date > CalendarEndDate)
        {
            return "text-steel-20";
        }

        var outputClasses = string.Empty;
        if (DateIsInASelectedPeriod(date))
        {
            outputClasses += "bg-green-10";
        }
        else
        {
            outputClasses += "bg-steel-10";
        }

        // The left edge is rounded on the calendar start and on the day after any period end,
        // which is the first day of each period.
        if (date == CalendarStartDate || PeriodEndDates.Contains(date.AddDays(-1)))
        {
            outputClasses += " rounded-l-xl";
        }

        if (isAPeriodEndDate)
        {
            outputClasses += " rounded-r-xl";
        }

        return outputClasses;
    }

    private bool DateIsInASelectedPeriod(DateOnly date)
    {
        return SelectedPeriods.Any(p => date >= GetPeriodStartDate(p.EndDate) && date <= p.EndDate);
    }

    private DateOnly? GetPeriodStartDate(DateOnly endDate)
    {
        var priorEndDates = PeriodEndDates.Where(date => date < endDate).OrderDescending().ToList();
        // E.g. with end dates January 31 and February 28, the period ending February 28 starts on
        // February 1, and the one ending January 31 starts at CalendarStartDate.
        return priorEndDates.Count == 0 ? CalendarStartDate : priorEndDates.First().AddDays(1);
    }

    private string GetMonthId(string monthName)
    {
        return $"{monthName.ToLower()}-{Year}";
    }

    private static CalendarDay[] GetEmptyWeek()
    {
        return new[] { new CalendarDay(), new CalendarDay(), new CalendarDay(), new CalendarDay(), new CalendarDay(), new CalendarDay(), new CalendarDay() };
    }
}
