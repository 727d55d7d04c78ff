using ClaimsManagement.Shared.Features.Shared;

namespace ClaimsManagement.Shared.Features.Generate.Shared;

/// <summary>
/// Helper class for calculating the end dates for the periods of a claim or settlement.
/// </summary>
public static class ClaimAndSettlementDateHelper
{
    /// <summary>
    /// Calculate the end of periods for the claim or settlements based on the given frequency.
    /// </summary>
    /// <param name="agreementStartDate">Start date of the agreements period</param>
    /// <param name="agreementEndDate">End date of the agreements period</param>
    /// <param name="frequency">Claim Frequency</param>
    /// <param name="latestExistingEndDate">If there are existing claims for the trading partner, pass the latest end date so that no overlapping periods are created</param>
    /// <param name="agreements">
    /// If we are generating claims/settlements for several agreements,
    /// then these are the agreements that are being used to generate the dates for the end of periods, we need these because these will determine the range of periods that we need
    /// to be generated.
    /// </param>
    /// <param name="oneOffEndDate">End date if the claim/settlement has been set to be one-off.</param>
    /// <param name="periodEndDates">End dates for the claim settlement periods from a custom calendar that they have defined.</param>
    /// <returns>Dates that represent the ends of the periods</returns>
    /// <exception cref="ArgumentOutOfRangeException">Invalid frequency value provided.</exception>
    public static List<DateOnly> GetEndDates(
        DateOnly agreementStartDate,
        DateOnly agreementEndDate,
        GenerationFrequency frequency,
        DateOnly? latestExistingEndDate,
        Agreement[] agreements,
        DateOnly? oneOffEndDate = null,
        IEnumerable<DateOnly>? periodEndDates = null)
    {
        return frequency switch
        {
            GenerationFrequency.OneOff => GetOneOffEndOfPeriod(agreementEndDate, oneOffEndDate),
            GenerationFrequency.UseCustomCalendar => GetEndDatesFromCalenderPeriods(agreementStartDate, agreementEndDate, agreements, periodEndDates, latestExistingEndDate),
            GenerationFrequency
                    .Monthly or
                    GenerationFrequency.Quarterly or
                    GenerationFrequency.Biannually or
                    GenerationFrequency.Annually =>
                GetPeriodFromStandardFrequencies(
                    agreementStartDate,
                    agreementEndDate,
                    frequency,
                    agreements,
                    latestExistingEndDate),
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    /// <summary>
    /// Get the end of periods based on the start and end date of the agreement, and the frequency.
    /// </summary>
    /// <param name="agreementStartDate">Start date of the agreement</param>
    /// <param name="agreementEndDate">End date of the agreement</param>
    /// <param name="frequency">Claim Frequency</param>
    /// <param name="agreements">
    /// If we are generating claims/settlements for several agreements,
    /// then these are the agreements that are being used to generate the dates for the end of periods, we need these because these will determine the range of periods that we need
    /// to be generated.
    /// </param>
    /// <param name="latestExistingEndDate">If there are existing claims for the trading partner, pass the latest end date so that no overlapping periods are created</param>
    /// <returns>Dates that represent the ends of the periods</returns>
    /// <exception cref="ArgumentOutOfRangeException">Invalid frequency value provided</exception>
    private static List<DateOnly> GetPeriodFromStandardFrequencies(
        DateOnly agreementStartDate,
        DateOnly agreementEndDate,
        GenerationFrequency frequency,
        Agreement[] agreements,
        DateOnly? latestExistingEndDate)
    {
        List<DateOnly> listOfPeriodEndDates = [];

        int periodLengthInMonth = GetPeriodLengthInMonths(frequency);

        DateOnly startOfPeriodRange = agreementStartDate;

        int counter = 1;
        while (startOfPeriodRange <= agreementEndDate)
        {
            // As we are looking at months, we are adding months to the original agreementStartDate
            DateOnly endOfPeriod = agreementStartDate.AddMonths(counter * periodLengthInMonth).AddDays(-1);
            DateOnly endDateBeingUsedForPeriod = endOfPeriod <= agreementEndDate ? endOfPeriod : agreementEndDate;
            // A period counts if an agreement starts inside it or is already running at its start;
            // agreements starting later are not matched by the second test.
            if (agreements.Any(a => (a.StartDate >= startOfPeriodRange && a.StartDate <= endDateBeingUsedForPeriod) ||
                                    (a.StartDate <= startOfPeriodRange && a.EndDate >= startOfPeriodRange)))
            {
                // The last period is clipped to the agreement end, e.g. a yearly schedule from 1
                // Jan ending 30 Jun yields 30 Jun.
                listOfPeriodEndDates.Add(endOfPeriod <= agreementEndDate ? endOfPeriod : agreementEndDate);
            }
            // Advancing from the unclipped end guarantees the loop exits once a period passes
            // agreementEndDate.
            startOfPeriodRange = endOfPeriod.AddDays(1);
            counter++;
        }

        // Filtering after generation keeps the month offsets aligned with the agreement start
        // while dropping periods already claimed; only strictly later ends survive.
        return listOfPeriodEndDates.Where(e => (!latestExistingEndDate.HasValue || e > latestExistingEndDate.Value)).ToList();
    }

    private static List<DateOnly> GetOneOffEndOfPeriod(DateOnly agreementEndDate, DateOnly? oneOffEndDate)
    {
        // With no one-off date, nothing is generated.
        if (!oneOffEndDate.HasValue)
        {
            return [];
        }

        List<DateOnly> listOfPeriodEndDates = [];

        // A one-off date past the agreement end is capped to that end.
        var effectiveEndDate = oneOffEndDate.Value > agreementEndDate ? agreementEndDate : oneOffEndDate.Value;

        listOfPeriodEndDates.Add(effectiveEndDate);

        return listOfPeriodEndDates;
    }

    private static List<DateOnly> GetEndDatesFromCalenderPeriods(
        DateOnly agreementStartDate,
        DateOnly agreementEndDate,
        Agreement[] agreements,
        IEnumerable<DateOnly>? periodEndDates,
        DateOnly? latestExistingEndDate)
    {
        // Materialised once because the sequence is enumerated for the minimum and again in the
        // loop.
        DateOnly[] customCalendars = periodEndDates?.ToArray() ?? [];

        List<DateOnly> listOfPeriodEndDates = [];

        if (customCalendars.Length == 0)
        {
            return listOfPeriodEndDates;
        }

        // The first custom period starts at the earlier of the calendar's first date and the
        // agreement start, so the first end date covers everything before it.
        var startOfPeriodRange = customCalendars.Min() < agreementStartDate ? customCalendars.Min() : agreementStartDate;
        // End dates are walked in the given order; each period starts the day after the previous
        // end, so unsorted input gives inverted ranges.
        foreach (var endDate in customCalendars)
        {
            if (agreements.Any(a => (a.StartDate >= startOfPeriodRange && a.StartDate <= endDate) ||
                                    (a.StartDate <= startOfPeriodRange && a.EndDate >= startOfPeriodRange)))
            {
                // Ends beyond the agreement end are clipped, so several calendar dates can produce
                // the same clipped date.
                listOfPeriodEndDates.Add(agreementEndDate <= endDate ? agreementEndDate : endDate);
            }
            startOfPeriodRange = endDate.AddDays(1);
        }

        return listOfPeriodEndDates.Where(e => (!latestExistingEndDate.HasValue || e > latestExistingEndDate.Value)).ToList();
    }

    /// <summary>
    /// Get the corresponding length of months based on the frequency enum value.
    /// </summary>
    /// <param name="frequency">Claim Frequency</param>
    /// <returns>number that represents the months of the given frequency</returns>
    /// <exception cref="ArgumentOutOfRangeException">wrong generation frequency value provided</exception>
    private static int GetPeriodLengthInMonths(GenerationFrequency frequency)
    {
        // Only the four month-based frequencies are valid; others throw.
        return frequency switch
        {
            GenerationFrequency.Monthly => 1,
            GenerationFrequency.Quarterly => 3,
            GenerationFrequency.Biannually => 6,
            GenerationFrequency.Annually => 12,
            _ => throw new ArgumentOutOfRangeException()
        };
    }
}
