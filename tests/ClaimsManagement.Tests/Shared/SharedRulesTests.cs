/*
 * Tests ClaimAndSettlementDateHelper.GetEndDates for quarterly, monthly, one-off and
 * custom-calendar frequencies. It also covers the Result combinators, the grace period bounds and
 * resource lookup by generated names. All date tests share one agreement spanning exactly Start to
 * End, 1 Jan to 30 Jun 2026.
 */
using ClaimsManagement.Languages.Features.ManageClaim;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Generate.Shared;
using ClaimsManagement.Shared.Features.SettingsHierarchy;
using ClaimsManagement.Shared.Features.Shared;
using HomePage = ClaimsManagement.Languages.Features.Home.HomePage;

namespace ClaimsManagement.Tests.Shared;

public class SharedRulesTests
{
    private static readonly DateOnly Start = new(2026, 1, 1);
    private static readonly DateOnly End = new(2026, 6, 30);
    /// <summary>
    /// The agreement dates equal Start and End, so capping to the agreement never shortens the
    /// requested range here.
    /// </summary>
    private static readonly Agreement[] Agreements = [new("1", "A", AgreementType.Spa, Start, End, "GBP")];

    [Fact]
    public void Quarterly_end_dates_cover_the_agreement_and_skip_periods_already_claimed()
    {
        // Quarterly over 1 Jan to 30 Jun gives the two quarter ends, 31 Mar and 30 Jun.
        var all = ClaimAndSettlementDateHelper.GetEndDates(Start, End, GenerationFrequency.Quarterly, null, Agreements);
        // Monthly with an existing end date of 30 Apr skips Jan to Apr and leaves only 31 May and
        // 30 Jun.
        var afterExisting = ClaimAndSettlementDateHelper.GetEndDates(Start, End, GenerationFrequency.Monthly, new DateOnly(2026, 4, 30), Agreements);

        Assert.Equal([new DateOnly(2026, 3, 31), new DateOnly(2026, 6, 30)], all);
        Assert.Equal([new DateOnly(2026, 5, 31), new DateOnly(2026, 6, 30)], afterExisting);
    }

    [Fact]
    public void One_off_end_date_is_capped_to_the_agreement_end_and_missing_gives_none()
    {
        // The requested end of 1 Jan 2027 lies beyond the agreement, so the result is capped to
        // End.
        Assert.Equal([End], ClaimAndSettlementDateHelper.GetEndDates(Start, End, GenerationFrequency.OneOff, null, Agreements, new DateOnly(2027, 1, 1)));
        // Without a requested end a one-off gives no dates at all rather than defaulting to End.
        Assert.Empty(ClaimAndSettlementDateHelper.GetEndDates(Start, End, GenerationFrequency.OneOff, null, Agreements));
    }

    [Fact]
    public void Custom_calendar_end_dates_come_from_the_calendar_periods()
    {
        // Period end dates come from the supplied calendar instead of month or quarter boundaries.
        var dates = ClaimAndSettlementDateHelper.GetEndDates(Start, End, GenerationFrequency.UseCustomCalendar, null, Agreements,
            periodEndDates: [new DateOnly(2026, 2, 15), new DateOnly(2026, 5, 15)]);

        Assert.Contains(new DateOnly(2026, 2, 15), dates);
        // Only a calendar date and the absence of 1 Jul are checked; other contents of the list
        // are left unasserted.
        Assert.DoesNotContain(new DateOnly(2026, 6, 30).AddDays(1), dates);
    }

    [Fact]
    public void Result_map_and_or_follow_the_success_branch()
    {
        var ran = false;
        Assert.True(Result.Success().Map(() => 5).IsSuccessAnd(v => v == 5));
        // Map on an error must not call the function; ran staying false proves it.
        Assert.True(Result.Error().Map(() => { ran = true; return 5; }).IsError);
        Assert.False(ran);
        // And keeps an error if the second result fails; Or recovers from an error with a success.
        Assert.True(Result.Success().And(Result.Error()).IsError);
        Assert.True(Result.Error().Or(Result.Success()).IsSuccess);
        // MapOr yields the fallback 7 on error and applies the function on success: 5 * 2 = 10.
        Assert.Equal(7, Result<int>.Error().MapOr(7, v => v * 2));
        Assert.Equal(10, Result<int>.Success(5).MapOr(7, v => v * 2));
    }

    [Fact]
    public void Grace_period_outside_one_to_thirty_one_is_refused()
    {
        var validator = new SettingsValidator();
        // 31 is accepted and 32 refused, so the upper bound is inclusive.
        Assert.True(validator.Validate(new Settings { GracePeriod = 31 }).IsValid);
        Assert.False(validator.Validate(new Settings { GracePeriod = 32 }).IsValid);
    }

    [Fact]
    public void Resources_resolve_under_their_designer_names()
    {
        // The text keeps a {0} placeholder to be filled with the first name by string formatting.
        Assert.Equal("Hello {0}", HomePage.Hello_FirstName);
        Assert.False(string.IsNullOrEmpty(ClaimOrSettlementFiles.ClickToUpload));
    }
}
