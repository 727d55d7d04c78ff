/*
 * Turns the StartDate to EndDate range into month lists per year: whenever parameters are set, one
 * dictionary is built for each calendar year, mapping each month number inside the range to its
 * year.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using ClaimsManagement.Shared.Features.CustomCalendars.Shared;

namespace ClaimsManagement.Client.Features.CustomCalendars.Shared
{
    [Authorize]
    public partial class CalendarView : ComponentBase
    {
        private List<Dictionary<int, int>> _yearsToDisplay = new();
        [Parameter] public DateOnly StartDate { get; set; }
        [Parameter] public DateOnly EndDate { get; set; }
        [Parameter] public List<DateOnly> PeriodEndDates { get; set; } = new();
        [Parameter] public List<CalendarPeriod> SelectedPeriods { get; set; } = new();

        protected override void OnParametersSet()
        {
            // Rebuilt from scratch so months from earlier parameter values never linger.
            _yearsToDisplay = new List<Dictionary<int, int>>();

            foreach (var year in GetYears())
            {
                _yearsToDisplay.Add(GetMonths(year));
            }
        }

        private List<int> GetYears()
        {
            var response = new List<int>();

            for (int i = StartDate.Year; i <= EndDate.Year; i++)
            {
                response.Add(i);
            }

            return response;
        }

        private Dictionary<int, int> GetMonths(int year)
        {
            var response = new Dictionary<int, int>();
            // Both bounds are set to day 1 so whole months compare; for 2023-11-15 to 2024-02-03
            // this yields months 11 and 12 for 2023 and months 1 and 2 for 2024.
            var first = StartDate.Year == year ? new DateOnly(StartDate.Year, StartDate.Month, 1) : new DateOnly(year, 1, 1);
            var end = EndDate.Year == year ? new DateOnly(EndDate.Year, EndDate.Month, 1) : new DateOnly(year, 12, 1);

            while (first <= end)
            {
                // Month keys are unique within one year, so Add cannot hit a duplicate.
                response.Add(first.Month, first.Year);
                first = first.AddMonths(1);
            }

            return response;
        }
    }
}
