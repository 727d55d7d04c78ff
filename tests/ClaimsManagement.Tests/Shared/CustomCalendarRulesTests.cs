/*
 * Checks the custom calendar validator: one valid calendar passes, and each broken case yields
 * exactly its own messages, in order.
 */
using ClaimsManagement.Shared.Features.CustomCalendars.Shared;
using Text = ClaimsManagement.Languages.Features.CustomCalendars.CustomCalendars;

namespace ClaimsManagement.Tests.Shared;

public class CustomCalendarRulesTests
{
    [Fact]
    public void Each_broken_calendar_rule_is_refused_with_its_message()
    {
        var start = new DateOnly(2027, 1, 1);
        // Makes a single period, labelled P1 by default, ending on the given day of January.
        List<CalendarPeriod> OnePeriod(string label = "P1", int day = 31) => [new(label, new DateOnly(2027, 1, day))];
        (CustomCalendar Calendar, string[] Messages)[] cases =
        [
            (new("", start, OnePeriod()), [Text.NameCannotBeEmpty]),
            (new(new string('n', 51), start, OnePeriod()), [Text.NameTooLong]),
            (new() { Name = "c", Periods = OnePeriod() }, [Text.StartDateRequired, Text.AllPeriodEndDatesMustBeAfterTheStartDate]),
            (new("c", start, []), [Text.AtLeastOnePeriodMustBePopulated]),
            (new("c", new DateOnly(2027, 2, 1), OnePeriod()), [Text.AllPeriodEndDatesMustBeAfterTheStartDate]),
            (new("c", start, OnePeriod(label: "")), [Text.LabelOutOfRange]),
        ];

        // A period that ends on the start date itself is valid, so an end equal to the start
        // counts as after it.
        Assert.True(new CustomCalendar.CustomCalendarValidator().Validate(new CustomCalendar("c", start, OnePeriod(day: 1))).IsValid);
        foreach (var (calendar, messages) in cases)
        {
            // The whole ordered message list is compared, so a missing start date must yield both
            // its own message and the period-end message.
            Assert.Equal(messages, new CustomCalendar.CustomCalendarValidator().Validate(calendar).Errors.Select(e => e.ErrorMessage));
        }
    }
}
