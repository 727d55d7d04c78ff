/*
 * Runs the generate-claims and generate-settlements pages end to end: pick a partner, then
 * agreements, choose a frequency and a name, check the preview and submit, then compare the items
 * created in the store with what the preview listed. Each theory row runs the same steps against
 * the claim or settlement route; the two routes differ only in form and button ids, headings and
 * the AgreementKind of the agreements written in. Pick copes with autocomplete boxes whose option
 * lists reload and close while data loads. Agreement builds agreements for the Harbour tenant and
 * the Alpha partner that span the quarter.
 */
using AngleSharp.Dom;
using Bunit;
using Bunit.Extensions.WaitForHelpers;
using ClaimsManagement.Client;
using ClaimsManagement.Languages.Features.GenerateClaim;
using ClaimsManagement.Server.Store;
using ClaimsManagement.Shared.Features.Shared;
using ClaimsManagement.Tests.Infrastructure;

namespace ClaimsManagement.Tests.Client;

[Collection(nameof(PageActions))]
public class GenerateTests
{
    private static readonly Guid Harbour = Guid.Parse("10000000-0000-0000-0000-000000000001");
    private static readonly Guid Alpha = Guid.Parse("30000000-0000-0000-0000-000000000001");
    /// <summary>
    /// Month ends for January to March 2027. Agreement derives its dates from them: the start is 31
    /// Jan minus 30 days, which is 1 Jan, and the end is 31 Mar.
    /// </summary>
    private static readonly DateOnly[] QuarterEnds = [new(2027, 1, 31), new(2027, 2, 28), new(2027, 3, 31)];

    [Theory]
    [InlineData("/harbour/generate", "#addClaimForm", false)]
    [InlineData("/harbour/generate-settlements", "#addSettlementForm", true)]
    public void Generating_monthly_for_two_agreements_over_a_quarter_creates_the_items_the_preview_showed(string url, string form, bool isSettlement)
    {
        using var app = new AppHarness("Will Writer");
        var kind = isSettlement ? AgreementKind.Settlement : AgreementKind.Claim;
        // The agreements are written before the page opens, so the agreement box can list them.
        app.Store.Write(data => data.Agreements.AddRange(
            [Agreement("Q1-A", "Alpha Q1 north", kind), Agreement("Q1-B", "Alpha Q1 south", kind)]));
        var page = app.Open(url);

        page.On("#partner-name", e => e.Input("Alpha"));
        Pick(page, "#partner-name", "Alpha Supplies");
        // Each pick loads the agreements' settings (quarterly) before the next step; then the user picks monthly.
        foreach (var agreement in new[] { "Alpha Q1 north", "Alpha Q1 south" })
        {
            Pick(page, "#agreement-name:not([disabled])", agreement);
            // The quarterly preview ends on the last quarter end. Waiting for it after each pick
            // keeps the next pick from racing the previous settings load.
            page.WaitForAssertion(() => Assert.Contains(QuarterEnds[^1].ToString("MMMM dd, yyyy"), page.Markup), PageActions.Wait);
        }

        // The frequency select takes the enum's integer value.
        page.On("select[name=frequency]", e => e.Change(((int)GenerationFrequency.Monthly).ToString()));
        page.On("#name", e => e.Change("Q1 rebate"));

        page.WaitForAssertion(() =>
        {
            // With monthly frequency, all three month ends appear, and the count of 3 means one
            // item per month covering both agreements rather than one item per agreement.
            Assert.All(QuarterEnds, end => Assert.Contains(end.ToString("MMMM dd, yyyy"), page.Markup));
            Assert.Equal(isSettlement ? "Generate settlements" : "Generate claims", page.Find("main h1").TextContent);
            Assert.Contains((isSettlement ? "Settlements" : "Claims") + " to generate: 3", page.Markup);
        }, PageActions.Wait);
        page.On(form, e => e.Submit());

        // Declared outside the wait so that the list from the last passing read is the one checked
        // after it.
        List<ClaimOrSettlementEntity> created = [];
        page.WaitForAssertion(() =>
        {
            // Items are found by name prefix because generated names get the end date appended,
            // for example Q1 rebate_2027-02-28.
            created = app.Store.Read(data => data.LiveItems(Harbour, isSettlement).Where(i => i.Name.StartsWith("Q1 rebate")).ToList());
            Assert.Equal(QuarterEnds, created.Select(i => i.EndDate).Order());
            // A null Value means the calculation has not finished, so the wait also covers the
            // calculation.
            Assert.All(created, i => Assert.NotNull(i.Value));
        }, PageActions.Wait);
        Assert.All(created, i => Assert.Equal(["Q1-A", "Q1-B"], i.Agreements.Select(a => a.AgreementId)));
        // The February item starts on 1 Feb, the day after January's item ends.
        Assert.Contains(created, i => i.Name == "Q1 rebate_2027-02-28" && i.StartDate == new DateOnly(2027, 2, 1));
        // Calculated at 100 a day per agreement: two agreements over January.
        Assert.Equal(6200m, created.Single(i => i.EndDate == QuarterEnds[0]).Value);
    }

    /// <summary>
    /// The agreement with items must already hold items in the store for that kind, since the page
    /// shows the existing-items help text once it is picked.
    /// </summary>
    [Theory]
    [InlineData("/harbour/generate", "#generate-claim-save-button", false, "Alpha volume rebate 2025-26")]
    [InlineData("/harbour/generate-settlements", "#generate-settlement-save-button", true, "Alpha settlement terms 2026")]
    public void Two_agreements_of_which_one_has_items_cannot_be_saved(string url, string save, bool isSettlement, string agreementWithItems)
    {
        using var app = new AppHarness("Will Writer");
        app.Store.Write(data => data.Agreements.Add(Agreement("Q1-A", "Alpha Q1 north", isSettlement ? AgreementKind.Settlement : AgreementKind.Claim)));
        var page = app.Open(url);

        page.On("#partner-name", e => e.Input("Alpha"));
        Pick(page, "#partner-name", "Alpha Supplies");
        Pick(page, "#agreement-name:not([disabled])", agreementWithItems);
        // Waiting for the help text makes sure the first agreement's items have loaded before the
        // second agreement is added.
        page.WaitForAssertion(() => Assert.Contains(isSettlement ? PreviewTimeline.ExistingSettlementsHelpText : PreviewTimeline.ExistingClaimsHelpText, page.Markup), PageActions.Wait);
        Pick(page, "#agreement-name:not([disabled])", "Alpha Q1 north");
        page.On("#name", e => e.Change("Blocked"));

        // The preview says the existing items block generation, and Save agrees.
        page.WaitForElement("eds-info-message[status=error]", PageActions.Wait);
        // Save carries a disabled attribute while the preview reports the error.
        page.WaitForAssertion(() => Assert.True(page.Find(save).HasAttribute("disabled")), PageActions.Wait);
    }

    /// <summary>
    /// Clicks a dropdown option once the box lists it, opening the box again (as a user would) when
    /// a reload of its items has closed it; found and clicked in one renderer turn.
    /// </summary>
    private static void Pick(IRenderedComponent<App> page, string box, string name)
    {
        // Looks the option up afresh on each call, because any re-render replaces the list's
        // elements.
        IElement? Option() => page.FindAll("li[role=option] button").FirstOrDefault(b => b.TextContent.Contains(name));
        // Up to ten rounds of focus plus a 1.5-second wait, about 15 seconds in all. The loop
        // stops as soon as the option is listed.
        for (var attempt = 0; Option() is null && attempt < 10; attempt++)
        {
            // Focusing the box is what opens its option list again after a reload has closed it.
            page.On(box, e => e.Focus());
            try
            {
                // A timed-out round is swallowed so that the loop can refocus and try again,
                // instead of failing the test.
                page.WaitForAssertion(() => Assert.NotNull(Option()), TimeSpan.FromSeconds(1.5));
            }
            catch (WaitForFailedException)
            {
            }
        }

        // The lookup and the click run together inside the renderer's dispatcher, so no render can
        // replace the button between finding it and clicking it.
        page.InvokeAsync(() => Option()!.Click()).GetAwaiter().GetResult();
    }

    /// <summary>
    /// AnnualValue 36500 over 365 days gives the 100 a day behind the 6200 check: 31 January days ×
    /// 100 × 2 agreements.
    /// </summary>
    private static AgreementEntity Agreement(string id, string name, AgreementKind kind) => new()
    {
        Id = id,
        TenantKey = Harbour,
        Kind = kind,
        Name = name,
        Type = AgreementType.ProgramLine,
        SubTypeId = 1,
        CurrencyCode = "GBP",
        AnnualValue = 36500,
        TradingPartnerId = Alpha,
        StartDate = QuarterEnds[0].AddDays(-30),
        EndDate = QuarterEnds[^1],
        Category = "Grocery",
    };
}
