/*
 * Tests the claim and settlement agreement listings through the rendered App. Filters must narrow
 * the rows, bulk category assignment must write to the store, read-only users get no selection,
 * and the reschedule and schedule bulk actions keep their selection limits. Every event goes
 * through Act, which retries it with the Wait timeout until it runs without throwing on the
 * current render. Rows are read back by RowNames. Extra agreements are written straight into the
 * store before the page opens, so expected counts are seed rows plus the added ones.
 */
using AngleSharp.Dom;
using Bunit;
using ClaimsManagement.Client;
using ClaimsManagement.Server.Store;
using ClaimsManagement.Shared.Features.AgreementsListing.Shared;
using ClaimsManagement.Shared.Features.Shared;
using ClaimsManagement.Tests.Infrastructure;
using static ClaimsManagement.Tests.Client.PageActions;
using AgreementsListing = ClaimsManagement.Languages.Features.AgreementsListing.AgreementsListing;

namespace ClaimsManagement.Tests.Client;

public class AgreementsListingTests
{
    /// <summary>
    /// Picking Alpha Supplies in the Other Trading Partner filter and submitting must leave exactly
    /// the two Alpha claim agreements, in this order. Assigning Electronics to all selected rows
    /// must then show on both rows.
    /// </summary>
    [Fact]
    public void Claim_agreements_narrow_by_partner_and_two_get_a_new_category()
    {
        using var app = new AppHarness("Tessa Admin");
        var page = app.Open("/harbour/claim-agreements-listing");
        page.WaitForAssertion(() => Assert.Contains("Cobalt volume rebate 2026-27", page.Markup), Wait);

        Act(page, p => FilterButton(p, ".multi-select-filter", "Other Trading Partner").Click());
        Act(page, p => p.FindAll(".multi-select-filter label").First(l => l.TextContent.Contains("Alpha Supplies")).QuerySelector("input")!.Change(true));
        Act(page, p => FilterButton(p, ".multi-select-filter", "Other Trading Partner").Click());
        Act(page, p => p.Find("form").Submit());
        page.WaitForAssertion(() => Assert.Equal(["Alpha spring promotion 2026", "Alpha volume rebate 2025-26"], RowNames(page)), Wait);

        CategorizeAll(page, "Electronics");

        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tbody tr").Count(r => r.TextContent.Contains("Electronics"))), Wait);
        // Every claim agreement whose name starts with Alpha must hold the category in the store,
        // not only the rows on the page.
        Assert.All(app.Store.Read(d => d.Agreements.Where(a => a.Name.StartsWith("Alpha") && a.Kind == AgreementKind.Claim).ToList()),
            a => Assert.Equal("Electronics", a.Category));
    }

    /// <summary>
    /// Captures the unfiltered names once the search box is empty, narrows the list to Program
    /// line, then clears the Agreement Type filter and submits again. The names must match the
    /// first list exactly, order included.
    /// </summary>
    [Fact]
    public void Clearing_the_agreement_type_lists_every_type_again()
    {
        using var app = new AppHarness("Tessa Admin");
        var page = app.Open("/harbour/claim-agreements-listing");
        List<string> all = [];
        page.WaitForAssertion(() =>
        {
            Assert.Contains("Cobalt volume rebate 2026-27", page.Markup);
            Assert.Empty(page.Find(".search-bar input").GetAttribute("value") ?? "");
            all = RowNames(page);
        }, Wait);

        Act(page, p => FilterButton(p, ".single-select-filter", "Agreement Type").Click());
        Act(page, p => p.FindAll(".single-select-filter .filter-option").First(o => o.TextContent.Trim() == "Program line").Click());
        Act(page, p => p.Find("form").Submit());
        page.WaitForAssertion(() => Assert.True(RowNames(page).Count < all.Count), Wait);

        Act(page, p => FilterButton(p, ".single-select-filter", "Agreement Type").Click());
        Act(page, p => p.Find(".single-select-filter .filter-clear").Click());
        Act(page, p => p.Find("form").Submit());
        page.WaitForAssertion(() => Assert.Equal(all, RowNames(page)), Wait);
    }

    /// <summary>
    /// The agreementType query alone sets the type filter: Spa must leave exactly two settlement
    /// agreements before anything is clicked.
    /// </summary>
    [Fact]
    public void Settlement_agreements_narrow_by_the_agreement_type_query_and_two_get_a_new_category()
    {
        using var app = new AppHarness("Tessa Admin");
        var page = app.Open("/harbour/settlement-agreements-listing?agreementType=Spa");

        page.WaitForAssertion(() => Assert.Equal(["Alpha logistics settlement 2026", "Bramble euro settlement 2026"], RowNames(page)), Wait);
        CategorizeAll(page, "Grocery");

        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tbody tr").Count(r => r.TextContent.Contains("Grocery"))), Wait);
        Assert.Equal("Grocery", app.Store.Read(d => d.Agreements.Single(a => a.Name == "Bramble euro settlement 2026").Category));
    }

    /// <summary>
    /// Rita Reader must see no filter button starting with Mode and no checkbox in the table body.
    /// </summary>
    [Fact]
    public void A_read_only_user_gets_no_bulk_modes_and_no_row_selection()
    {
        using var app = new AppHarness("Rita Reader");
        var page = app.Open("/harbour/claim-agreements-listing");

        page.WaitForAssertion(() => Assert.Contains("Cobalt volume rebate 2026-27", page.Markup), Wait);
        Assert.DoesNotContain(page.FindAll(".single-select-filter > button"), b => b.TextContent.Trim().StartsWith("Mode"));
        Assert.Empty(page.FindAll("tbody input[type=checkbox]"));
    }

    /// <summary>
    /// Error state mode lists 16 rows when 14 are added, so two come from seed data. Selecting all
    /// 16 must disable reschedule, and unchecking one (15 left) must enable it, which places the
    /// limit at 15.
    /// </summary>
    [Fact]
    public void Reschedule_takes_one_to_fifteen_agreements()
    {
        using var app = new AppHarness("Tessa Admin");
        AddClaimAgreements(app, 14, AgreementAutoSchedulerStatus.Errored);
        var page = OpenInMode(app, "Error state");
        page.WaitForAssertion(() => Assert.Equal(16, RowNames(page).Count), Wait);

        Act(page, p => p.Find("input[aria-label='Select all']").Change(true));
        page.WaitForAssertion(() => Assert.True(page.Find("#bulk-reschedule").HasAttribute("disabled")), Wait);

        Act(page, p => p.FindAll("tbody input[type=checkbox]")[0].Change(false));
        page.WaitForAssertion(() => Assert.False(page.Find("#bulk-reschedule").HasAttribute("disabled")), Wait);
    }

    /// <summary>
    /// Schedule mode lists 101 rows: the 96 added plus five others. With all selected, a tenant
    /// admin must get a disabled schedule button and the over-a-hundred message, while a platform
    /// admin gets neither. Each pass builds and disposes its own harness, and both passes expect
    /// the same 101 rows.
    /// </summary>
    [Fact]
    public void Schedule_holds_tenant_admins_to_a_hundred_agreements_and_not_platform_admins()
    {
        foreach (var (user, limited) in new[] { ("Tessa Admin", true), ("Paula Platform", false) })
        {
            using var app = new AppHarness(user);
            AddClaimAgreements(app, 96, AgreementAutoSchedulerStatus.NotScheduled);
            var page = OpenInMode(app, "Schedule");
            page.WaitForAssertion(() => Assert.Equal(101, RowNames(page).Count), Wait);

            Act(page, p => p.Find("input[aria-label='Select all']").Change(true));

            page.WaitForAssertion(() =>
            {
                Assert.Equal(limited, page.Find("#bulk-schedule").HasAttribute("disabled"));
                Assert.Equal(limited, page.Markup.Contains(AgreementsListing.CannotScheduleMoreThanHundredMessage));
            }, Wait);
        }
    }

    /// <summary>
    /// Opens the claim agreements listing, waits for a known seeded agreement and picks the given
    /// Mode entry. No form submit follows, and callers wait for the rows themselves.
    /// </summary>
    private static IRenderedComponent<App> OpenInMode(AppHarness app, string mode)
    {
        var page = app.Open("/harbour/claim-agreements-listing");
        page.WaitForAssertion(() => Assert.Contains("Cobalt volume rebate 2026-27", page.Markup), Wait);
        Act(page, p => FilterButton(p, ".single-select-filter", "Mode").Click());
        Act(page, p => p.FindAll(".single-select-filter .filter-option").First(o => o.TextContent.Trim() == mode).Click());
        return page;
    }

    /// <summary>
    /// Switches to Assign Categories mode, selects every listed row and opens the bulk categorize
    /// dialog. It then picks the category in the dialog's own single-select filter and confirms
    /// with the dialog's prominent button. Each step needs the render left by the one before, which
    /// Act waits for by retrying.
    /// </summary>
    private static void CategorizeAll(IRenderedComponent<App> page, string category)
    {
        Act(page, p => FilterButton(p, ".single-select-filter", "Mode").Click());
        Act(page, p => p.FindAll(".single-select-filter .filter-option").First(o => o.TextContent.Trim() == "Assign Categories").Click());
        Act(page, p => p.Find("input[aria-label='Select all']").Change(true));
        Act(page, p => p.Find("#bulk-categorize").Click());
        Act(page, p => p.Find(".modal .single-select-filter > button").Click());
        Act(page, p => p.FindAll(".modal .filter-option").First(o => o.TextContent.Trim() == category).Click());
        Act(page, p => p.Find(".modal button.eds-button--prominent").Click());
    }

    /// <summary>
    /// Adds count Spa claim agreements in GBP for 2026 to the Harbour tenant, all tied to its first
    /// trading partner. i runs from 1 to count, so ids run CA-X001, CA-X002 and on, and InternalId
    /// runs from 9001. Only Errored agreements get a FailedReason (TransientError); the rest keep
    /// null.
    /// </summary>
    private static void AddClaimAgreements(AppHarness app, int count, AgreementAutoSchedulerStatus status)
        => app.Store.Write(d =>
        {
            // Single requires exactly one tenant with the Harbour identifier.
            var harbour = d.Tenants.Single(t => t.TenantIdentifier == AppHarness.Harbour).Key;
            var partner = d.TradingPartners.First(p => p.TenantKey == harbour).Id;
            d.Agreements.AddRange(Enumerable.Range(1, count).Select(i => new AgreementEntity
            {
                Id = $"CA-X{i:D3}", InternalId = 9000 + i, TenantKey = harbour, Kind = AgreementKind.Claim, Name = $"Extra agreement {i:D3}",
                Type = AgreementType.Spa, CurrencyCode = "GBP", TradingPartnerId = partner, StartDate = new(2026, 1, 1), EndDate = new(2026, 12, 31),
                AutoSchedulerStatus = status, FailedReason = status == AgreementAutoSchedulerStatus.Errored ? AutoSchedulerFailedReason.TransientError : null,
            }));
        });

    /// <summary>
    /// Skips any cell holding an input, so the selection checkbox cell is passed over and the first
    /// text column is read whether or not rows are selectable. A row with no such cell makes First
    /// throw.
    /// </summary>
    private static List<string> RowNames(IRenderedComponent<App> page)
        => page.FindAll("tbody tr").Select(r => r.QuerySelectorAll("td").First(td => td.QuerySelector("input") is null).TextContent.Trim()).ToList();

    /// <summary>One event, retried until it reaches the current render (the page re-renders while its filters load).</summary>
    private static void Act(IRenderedComponent<App> page, Action<IRenderedComponent<App>> action)
        => page.WaitForAssertion(() => action(page), Wait);

    /// <summary>
    /// Matches a direct-child button of the filter by trimmed prefix, so text after the label still
    /// matches; if several match, the first one wins.
    /// </summary>
    private static IElement FilterButton(IRenderedComponent<App> page, string filter, string label)
        => page.FindAll($"{filter} > button").First(b => b.TextContent.Trim().StartsWith(label));
}
