/*
 * Declares the request that adds a custom calendar, with a fixed route and a Result holding a Guid
 * or a string, plus a validator that hands the calendar to the shared calendar validator.
 */
using ClaimsManagement.Shared.Features.CustomCalendars.Shared;
using FluentValidation;

namespace ClaimsManagement.Shared.Features.CustomCalendars.CreateCustomCalendar;

/// <summary>
/// Adds a new custom calendar.
/// </summary>
/// <param name="CustomCalendarToSave">The custom calendar to add</param>
public record AddCustomCalendarRequest(Features.CustomCalendars.Shared.CustomCalendar CustomCalendarToSave) : IRequest<Result<System.Guid, string>>
{
  public const string RouteTemplate = "api/add-custom-calendar";
}

public class AddCustomCalendarRequestValidator : AbstractValidator<AddCustomCalendarRequest>
{
  public AddCustomCalendarRequestValidator()
  {
    // FluentValidation checks nested objects only through a child validator like this one, so
    // without it the calendar's own rules would not run.
    RuleFor(x => x.CustomCalendarToSave)
        .SetValidator(new CustomCalendar.CustomCalendarValidator());
  }
}
