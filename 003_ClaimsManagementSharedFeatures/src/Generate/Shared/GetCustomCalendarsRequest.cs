using MediatR;

namespace ClaimsManagement.Shared.Features.Generate.Shared;

/// <summary>
/// Returns custom calendars whose end dates feed the custom-calendar schedule of the date helper.
/// </summary>
public record GetCustomCalendarsRequest : IRequest<Result<GetCustomCalendarsRequest.CustomCalendar[]>>
{
    public const string RouteTemplate = "api/get-custom-calendars-for-generation";

    /// <summary>
    /// Represents a custom calendar.
    /// </summary>
    /// <param name="Id">Id of the custom calendar.</param>
    /// <param name="Name">Name of the custom calendar.</param>
    /// <param name="EndDates">Period end dates of the custom calendar.</param>
    /// <param name="StartDate">The start date of the period 'EndDates'.</param>
    /// <param name="EndDate">The end date of the period 'EndDates'.</param>
    public record CustomCalendar(Guid Id, string Name, DateOnly[] EndDates, DateOnly StartDate, DateOnly EndDate);
}
