/*
 * MediatR request to delete a custom calendar, optionally with a generation frequency and a
 * replacement calendar id.
 */
using ClaimsManagement.Shared.Features.Shared;
using MediatR;

namespace ClaimsManagement.Shared.Features.CustomCalendars.EditCustomCalendar;

public record DeleteCustomCalendarRequest(Guid CalendarId, GenerationFrequency? Frequency, Guid? ReplacementCalendarId) : IRequest<Result>
{
    public const string RouteTemplate = "api/delete-calendar";
}
