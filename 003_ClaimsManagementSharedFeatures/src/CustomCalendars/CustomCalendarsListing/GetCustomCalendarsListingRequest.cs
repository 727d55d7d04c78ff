namespace ClaimsManagement.Shared.Features.CustomCalendars.CustomCalendarsListing;

/// <summary>
/// Returns the listing of custom calendars
/// </summary>
/// <param name="SearchTerm">The search term used to filter the listing by. Only items matching this search term will be returned</param>
public record GetCustomCalendarsListingRequest(string? SearchTerm) : IRequest<Result<GetCustomCalendarsListingRequest.CustomCalendar[]>>
{
  /// <summary>
  /// The search term is not part of this route.
  /// </summary>
  public const string RouteTemplate = "api/custom-calendars";

  /// <summary>
  /// One record for each custom calendar in the listing
  /// </summary>
  public record CustomCalendar(
      Guid Id,
      string Name,
      DateOnly StartDate,
      DateOnly EndDate,
      DateTimeOffset CreatedAt,
      string CreatedBy,
      DateTimeOffset LastModifiedAt,
      string LastModifiedBy);
}
