/*
 * MediatR request that fetches one custom calendar by id, with a route template whose placeholder
 * GetRoute fills in.
 */
using ClaimsManagement.Shared.Features.CustomCalendars.Shared;
using MediatR;

namespace ClaimsManagement.Shared.Features.CustomCalendars.EditCustomCalendar;

public record GetCustomCalendarRequest(Guid CalendarId) : IRequest<Result<CustomCalendar>>
{
    public const string RouteTemplate = "api/custom-calendar/{calendarId}";

    private const string RouteTemplateParameter = "{calendarId}";

    /// <summary>
    /// Plain text replacement, so GetRoute("abc") yields "api/custom-calendar/abc", with the
    /// argument inserted as given.
    /// </summary>
    public static string GetRoute(string calendarId) => RouteTemplate.Replace(RouteTemplateParameter, calendarId);
}
