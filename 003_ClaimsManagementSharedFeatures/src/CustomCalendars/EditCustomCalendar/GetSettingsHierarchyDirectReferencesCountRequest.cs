namespace ClaimsManagement.Shared.Features.CustomCalendars.EditCustomCalendar;

/// <summary>
/// Returns how many times a custom calendar is directly referenced by settings, together with the calendars that can replace it
/// </summary>
/// <param name="CalendarId">The ID of the custom calendar to check</param>
public record GetSettingsHierarchyDirectReferencesCountRequest(Guid CalendarId) : IRequest<Result<GetSettingsHierarchyDirectReferencesCountRequest.DataForCalendarReplacement>>
{
  public const string RouteTemplate = "api/custom-calendar-references/{calendarId}";
  private const string RouteTemplateParameter = "{calendarId}";

  /// <summary>
  /// Builds the concrete route by replacing the placeholder text, so the argument is inserted as
  /// given; for example "abc" gives "api/custom-calendar-references/abc".
  /// </summary>
  public static string GetRoute(string calendarId)
    => RouteTemplate.Replace(RouteTemplateParameter, calendarId);

  /// <summary>
  /// Result payload: the reference count plus the calendars offered as replacements for the one
  /// being checked.
  /// </summary>
  public record DataForCalendarReplacement(
      int NumberOfReferences,
      Calendar[] Calendars);

  public record Calendar(
      Guid Id,
      string Name,
      DateOnly StartDate,
      DateOnly EndDate);
}
