/*
 * One cell of a month grid; the parameterless constructor makes a blank padding cell with no day
 * number and no CSS classes.
 */
namespace ClaimsManagement.Client.Features.CustomCalendars.Shared;

public class CalendarDay
{
    public CalendarDay()
    {
        Day = null;
        ClassNames = string.Empty;
    }

    public CalendarDay(int day, string classNames, bool isEndOfPeriod)
    {
        Day = day;
        ClassNames = classNames;
        IsEndOfPeriod = isEndOfPeriod;
    }

    public int? Day { get; set; }
    public string ClassNames { get; set; }
    public bool IsEndOfPeriod { get; set; }
}
