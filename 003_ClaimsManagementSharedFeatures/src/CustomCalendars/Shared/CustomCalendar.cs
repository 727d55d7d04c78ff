/*
 * Defines a named custom calendar made of a start date and labelled periods, each ending on a
 * date, plus a FluentValidation validator for it. The parameterless constructor leaves StartDate
 * null and Periods empty, and the validator rejects both, so a calendar must be filled in before
 * it passes.
 */
using FluentValidation;

namespace ClaimsManagement.Shared.Features.CustomCalendars.Shared;

using ClaimsManagement.Languages.Features.CustomCalendars;

public class CalendarPeriod
{
    public CalendarPeriod(string label, DateOnly endDate)
    {
        this.Label = label;
        this.EndDate = endDate;
    }
    
    public string Label { get; set; }

    public DateOnly EndDate { get; set; }
}

public class CustomCalendar
{
    public CustomCalendar()
    {
        this.Name = string.Empty;
        this.Periods = [];
    }

    public CustomCalendar(string name, DateOnly startDate, List<CalendarPeriod> periods)
    {
        this.Name = name;
        this.StartDate = startDate;
        this.Periods = periods;
    }
    
    public string Name { get; set; }
    
    public DateOnly? StartDate { get; set; }
    
    public List<CalendarPeriod> Periods { get; set; }

    public class CustomCalendarValidator : AbstractValidator<CustomCalendar>
    {
        public CustomCalendarValidator()
        {
            RuleFor(x => x.Name)
                .NotEmpty().WithMessage(CustomCalendars.NameCannotBeEmpty);

            // Caps the name at 50 characters; the empty case is reported separately by the
            // NotEmpty rule above.
            RuleFor(x => x.Name)
                .Length(0, 50).WithMessage(CustomCalendars.NameTooLong);
            
            RuleFor(x => x.StartDate)
                .NotNull().WithMessage(CustomCalendars.StartDateRequired);
            
            RuleFor(x => x.Periods)
                .NotEmpty().WithMessage(CustomCalendars.AtLeastOnePeriodMustBePopulated);

            // Lifted comparison of DateOnly? with DateOnly: when StartDate is null, every period
            // fails, so this rule also fails for any non-empty list.
            RuleFor(x => new { x.StartDate, x.Periods })
                .Must(d => d.Periods.TrueForAll(p => p.EndDate >= d.StartDate))
                .WithMessage(CustomCalendars.AllPeriodEndDatesMustBeAfterTheStartDate);

            // Each label must hold 1 to 50 characters, so a label of length 51 fails.
            RuleFor(x => x.Periods)
                .Must(p => p.TrueForAll(a => a.Label.Length > 0 && a.Label.Length <= 50))
                .WithMessage(CustomCalendars.LabelOutOfRange);
        }
    }
}
