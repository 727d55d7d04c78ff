/*
 * Tests the end-date helper for claim and settlement generation and the request validators for
 * both kinds of criteria. Running builds an agreement that spans whole months of one year, so each
 * date case can be read in months. Each row of the refusal table is applied to claims and
 * settlements alike. One property is set by reflection on otherwise valid criteria, and only that
 * row's message may come back.
 */
using ClaimsManagement.Languages.General;
using ClaimsManagement.Shared.Features.Generate.GenerateClaim;
using ClaimsManagement.Shared.Features.Generate.GenerateSettlement;
using ClaimsManagement.Shared.Features.Generate.Shared;
using ClaimsManagement.Shared.Features.Shared;
using GenerateClaim = ClaimsManagement.Languages.Features.GenerateClaim.GenerateClaim;

namespace ClaimsManagement.Tests.Shared;

/// <summary>The date helper's branches and the generation criteria refusals (SharedRulesTests has the first cases).</summary>
public class GenerationRulesTests
{
    /// <summary>
    /// The name is the month range. The end is the last day of toMonth, found by adding a month to
    /// its first day and stepping back one day, so month lengths come out right.
    /// </summary>
    private static Agreement Running(int fromMonth, int toMonth)
        => new($"{fromMonth}-{toMonth}", "A", AgreementType.Spa, new DateOnly(2026, fromMonth, 1), new DateOnly(2026, toMonth, 1).AddMonths(1).AddDays(-1), "GBP");

    [Fact]
    public void Long_frequencies_clip_the_last_period_to_the_agreement_end()
    {
        Agreement[] halfYear = [Running(1, 6)];

        // An annual frequency starting in January gives a single period, clipped to the
        // agreement's June end instead of running to December.
        Assert.Equal([new DateOnly(2026, 6, 30)], ClaimAndSettlementDateHelper.GetEndDates(new(2026, 1, 1), new(2026, 6, 30), GenerationFrequency.Annually, null, halfYear));
        // Biannual periods counted from September end in late February, then in August, and the
        // August end is clipped to June.
        Assert.Equal([new DateOnly(2026, 2, 28), new DateOnly(2026, 6, 30)],
            ClaimAndSettlementDateHelper.GetEndDates(new(2025, 9, 1), new(2026, 6, 30), GenerationFrequency.Biannually, null, halfYear));
    }

    [Fact]
    public void Periods_in_which_no_agreement_runs_are_left_out()
    {
        // Monthly periods from January to June, with agreements running January to February and
        // May to June: March and April have no running agreement and produce no end date.
        var ends = ClaimAndSettlementDateHelper.GetEndDates(new(2026, 1, 1), new(2026, 6, 30), GenerationFrequency.Monthly, null, [Running(1, 2), Running(5, 6)]);

        Assert.Equal([new DateOnly(2026, 1, 31), new DateOnly(2026, 2, 28), new DateOnly(2026, 5, 31), new DateOnly(2026, 6, 30)], ends);
    }

    [Fact]
    public void A_frequency_outside_the_enum_is_refused()
        => Assert.Throws<ArgumentOutOfRangeException>(() =>
            ClaimAndSettlementDateHelper.GetEndDates(new(2026, 1, 1), new(2026, 6, 30), (GenerationFrequency)99, null, [Running(1, 6)]));

    [Fact]
    public void Calendar_periods_before_the_agreements_are_skipped_the_last_is_clipped_and_claimed_ones_dropped()
    {
        DateOnly[] calendar = [new(2026, 1, 31), new(2026, 3, 31), new(2026, 5, 31), new(2026, 8, 31)];
        // Runs the helper from March to June, with one agreement over the same months and the
        // given calendar period ends.
        List<DateOnly> Ends(DateOnly? latest, DateOnly[] periods)
            => ClaimAndSettlementDateHelper.GetEndDates(new(2026, 3, 1), new(2026, 6, 30), GenerationFrequency.UseCustomCalendar, latest, [Running(3, 6)], periodEndDates: periods);

        // The January end comes before the agreement and is skipped, the March and May ends are
        // kept, and the August end is clipped to June.
        Assert.Equal([new DateOnly(2026, 3, 31), new DateOnly(2026, 5, 31), new DateOnly(2026, 6, 30)], Ends(null, calendar));
        // When March is the latest end already claimed, the March period is dropped.
        Assert.Equal([new DateOnly(2026, 5, 31), new DateOnly(2026, 6, 30)], Ends(new DateOnly(2026, 3, 31), calendar));
        // An empty calendar gives no end dates.
        Assert.Empty(Ends(null, []));
    }

    /// <summary>
    /// Each row holds a criteria property, a value that breaks a single rule, and the one message
    /// expected for it; the frequency rows set one-off or custom calendar without the date or
    /// calendar those frequencies require.
    /// </summary>
    private static readonly (string Property, object? Value, string Message)[] Refusals =
    [
        ("Name", "", General.NameIsEmpty),
        ("AgreementIds", Array.Empty<string>(), GenerateClaim.AgreementIsEmpty),
        ("GracePeriod", 32, General.GracePeriodOutOfRange),
        ("OneOffEndDate", new DateOnly(2025, 12, 31), GenerateClaim.OneOffEndDateCannotBeBeforeTheEarliestStartDate),
        ("Frequency", GenerationFrequency.OneOff, GenerateClaim.OneOffEndDateIsRequiredForThisFrequency),
        ("Frequency", GenerationFrequency.UseCustomCalendar, GenerateClaim.CustomCalendarIsRequiredForThisFrequency),
    ];

    [Fact]
    public void Each_broken_generation_criterion_is_refused_with_its_message_for_claims_and_settlements()
    {
        var start = new DateOnly(2026, 1, 1);
        foreach (var (property, value, message) in Refusals)
        {
            // Fresh criteria are made each round, so a value set by reflection never carries into
            // the next case; the starting values pass, so only the changed property fails.
            var claims = new ClaimGenerationCriteria("Q1", Guid.NewGuid(), 5, GenerationFrequency.Monthly, null, ["A"], earliestStartDate: start);
            var settlements = new SettlementGenerationCriteria("Q1", Guid.NewGuid(), 5, GenerationFrequency.Monthly, null, ["A"], earliestStartDate: start);
            // GetProperty returns null for an unknown name, so the ! makes a misspelt row throw
            // here.
            typeof(ClaimGenerationCriteria).GetProperty(property)!.SetValue(claims, value);
            typeof(SettlementGenerationCriteria).GetProperty(property)!.SetValue(settlements, value);

            // A list holding exactly one message proves that the case breaks no other rule.
            Assert.Equal([message], new GenerateClaimsRequestValidator().Validate(new GenerateClaimsRequest(claims)).Errors.Select(e => e.ErrorMessage));
            Assert.Equal([message], new GenerateSettlementsRequestValidator().Validate(new GenerateSettlementsRequest(settlements)).Errors.Select(e => e.ErrorMessage));
        }
    }

    [Fact]
    public void A_one_off_end_date_without_an_earliest_start_date_is_accepted_for_claims_and_settlements()
    {
        var end = new DateOnly(2026, 3, 31);
        // With no earliest start date, the one-off end date has nothing to be compared against,
        // and it is accepted.
        var claims = new ClaimGenerationCriteria("Q1", Guid.NewGuid(), 5, GenerationFrequency.OneOff, null, ["A"], oneOffEndDate: end);
        var settlements = new SettlementGenerationCriteria("Q1", Guid.NewGuid(), 5, GenerationFrequency.OneOff, null, ["A"], oneOffEndDate: end);

        Assert.Empty(new GenerateClaimsRequestValidator().Validate(new GenerateClaimsRequest(claims)).Errors);
        Assert.Empty(new GenerateSettlementsRequestValidator().Validate(new GenerateSettlementsRequest(settlements)).Errors);
    }
}
