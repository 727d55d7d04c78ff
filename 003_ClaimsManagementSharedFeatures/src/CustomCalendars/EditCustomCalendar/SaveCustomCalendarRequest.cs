using ClaimsManagement.Shared.Features.CustomCalendars.Shared;
using FluentValidation;

namespace ClaimsManagement.Shared.Features.CustomCalendars.EditCustomCalendar;

/// <summary>
/// Saves an existing custom calendar
/// </summary>
/// <param name="CustomCalendarId">The ID of the custom calendar</param>
/// <param name="CustomCalendar">The custom calendar to save</param>
public record SaveCustomCalendarRequest(
    Guid CustomCalendarId,
    ClaimsManagement.Shared.Features.CustomCalendars.Shared.CustomCalendar CustomCalendar) 
    : IRequest<Result>
{
  /// <summary>
  /// The calendar ID travels in the request body, so the route carries no parameter.
  /// </summary>
  public const string RouteTemplate = "api/save-custom-calendar";
};

/// <summary>
/// FluentValidation rules for the save request, reusing the shared calendar validator.
/// </summary>
public class SaveCustomCalendarRequestValidator : AbstractValidator<SaveCustomCalendarRequest>
{
  public SaveCustomCalendarRequestValidator()
  {
    // Only the nested calendar is validated here; the ID is not checked by this validator.
    RuleFor(x => x.CustomCalendar)
        .SetValidator(new CustomCalendar.CustomCalendarValidator());
  }
}
