/*
 * Carries the modal's chosen label and end date to the parent, with template and start date set
 * only for template-based adds and left null otherwise.
 */
using ClaimsManagement.Shared.Features.CustomCalendars.Shared;

namespace ClaimsManagement.Client.Features.CustomCalendars.Shared;

public class AddPeriodsSelection
{
    public AddPeriodsSelection(string label, DateOnly endDate, CalendarTemplate? template = null, DateOnly? startDate = null)
    {
        Label = label;
        Template = template;
        StartDate = startDate;
        EndDate = endDate;
    }

    public string Label { get; set; }
    public CalendarTemplate? Template { get; set; }
    public DateOnly? StartDate { get; set; }
    public DateOnly EndDate { get; set; }
}
