/*
 * Checks the date-range rules of the claims and settlements search validators. A reversed range is
 * refused, while equal dates and ranges missing either end are allowed. Every request is built
 * inline from the shared Start date, so no state passes between tests.
 */
using ClaimsManagement.Shared.Features.Listing.Claims;
using ClaimsManagement.Shared.Features.Listing.Settlements;

namespace ClaimsManagement.Tests.Shared;

public class ListingRulesTests
{
    private static readonly DateOnly Start = new(2026, 4, 1);

    [Fact]
    public void Claims_search_refuses_an_end_before_the_start_and_allows_one_day_and_open_ranges()
    {
        var validator = new SearchClaimsRequestValidator();

        var refused = validator.Validate(new SearchClaimsRequest { StartDate = Start, EndDate = Start.AddDays(-1) });

        // Assert.Single both requires exactly one error and returns it, so the reversed range is
        // reported only against EndDate and never against StartDate as well.
        Assert.Equal(nameof(SearchClaimsRequest.EndDate), Assert.Single(refused.Errors).PropertyName);
        Assert.True(validator.Validate(new SearchClaimsRequest { StartDate = Start, EndDate = Start }).IsValid);
        // With only one end given the range is open, so there is nothing to compare and the
        // request passes.
        Assert.True(validator.Validate(new SearchClaimsRequest { StartDate = Start }).IsValid);
        Assert.True(validator.Validate(new SearchClaimsRequest { EndDate = Start }).IsValid);
    }

    [Fact]
    public void Settlements_search_compares_the_dates_only_when_both_are_given()
    {
        var validator = new SearchSettlementsRequestValidator();

        Assert.False(validator.Validate(new SearchSettlementsRequest { StartDate = Start, EndDate = Start.AddDays(-1) }).IsValid);
        Assert.True(validator.Validate(new SearchSettlementsRequest { StartDate = Start }).IsValid);
        // An end date that lies before Start still passes here, because with no start date there
        // is nothing to compare it against.
        Assert.True(validator.Validate(new SearchSettlementsRequest { EndDate = Start.AddDays(-1) }).IsValid);
    }
}
