/*
 * Calendar templates for custom calendars. Each is tagged with EnumDisplayName, so its label comes
 * from the key of the same name in the CustomCalendars resource class. Member order fixes the
 * underlying values at 0, 1 and 2.
 */
using Enable.EnumDisplayName;
using ClaimsManagement.Languages.Features.CustomCalendars;

namespace ClaimsManagement.Client.Features.CustomCalendars.Shared
{
    public enum CalendarTemplate
    {
        [EnumDisplayName(nameof(ClaimsManagement.Languages.Features.CustomCalendars.CustomCalendars.Monthly), typeof(ClaimsManagement.Languages.Features.CustomCalendars.CustomCalendars))]
        Monthly,

        [EnumDisplayName(nameof(ClaimsManagement.Languages.Features.CustomCalendars.CustomCalendars.Quarterly), typeof(ClaimsManagement.Languages.Features.CustomCalendars.CustomCalendars))]
        Quarterly,

        [EnumDisplayName(nameof(ClaimsManagement.Languages.Features.CustomCalendars.CustomCalendars.FourFourFiveCalendar), typeof(ClaimsManagement.Languages.Features.CustomCalendars.CustomCalendars))]
        FourFourFiveCalendar,
    }
}
