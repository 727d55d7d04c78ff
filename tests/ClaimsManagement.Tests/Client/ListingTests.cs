/*
 * Exercises the claims and settlements listings: filters, bulk settle, post and delete, reset,
 * query-string presets, permissions and the ERP download. Results are checked as row names in the
 * markup and as statuses in the store. Every interaction goes through Act, which retries a whole
 * find-and-fire step until it succeeds against the current render. The helpers build on Act:
 * RowNames reads each row's name, SelectRow ticks a row, Confirm runs a bulk button and its modal,
 * and TickPartner and PickStatus drive the multi-select and single-select filters.
 */
using AngleSharp.Dom;
using Bunit;
using ClaimsManagement.Client;
using ClaimsManagement.Shared.Features.Shared;
using ClaimsManagement.Tests.Infrastructure;
using static ClaimsManagement.Tests.Client.PageActions;

namespace ClaimsManagement.Tests.Client;

public class ListingTests
{
    [Fact]
    public void Claims_listing_narrows_by_partner_and_settles_two_claims()
    {
        using var app = new AppHarness("Tessa Admin");
        var page = app.Open("/harbour/claims-listing");
        // A known row appearing shows that the first search has loaded before any filter is
        // touched.
        page.WaitForAssertion(() => Assert.Contains("Alpha volume rebate Q3 2026", page.Markup), Wait);

        TickPartner(page, "Bramble Beverages");
        // Filters take effect only when the form is submitted. The two rows are then expected with
        // the later quarter first.
        Act(page, p => p.Find("form").Submit());
        page.WaitForAssertion(() => Assert.Equal(["Bramble SPA Q3 2026", "Bramble SPA Q2 2026"], RowNames(page)), Wait);

        SelectRow(page, "Bramble SPA Q3 2026");
        SelectRow(page, "Bramble SPA Q2 2026");
        Confirm(page, "#bulk-settle");

        // The markup shows both rows as settled before the store is read, so the store check
        // follows a finished bulk action.
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tbody tr").Count(r => r.TextContent.Contains("Settled"))), Wait);
        Assert.Equal([ClaimStatus.Settled, ClaimStatus.Settled], app.Store.Read(d => d.ClaimsAndSettlements
            .Where(c => c.Name.StartsWith("Bramble SPA Q")).Select(c => c.Status).ToList()));
    }

    [Fact]
    public void Settlements_listing_narrows_by_status_and_posts_the_settlement()
    {
        using var app = new AppHarness("Tessa Admin");
        var page = app.Open("/harbour/settlements-listing");
        page.WaitForAssertion(() => Assert.Contains("Cobalt settlement 2025", page.Markup), Wait);

        PickStatus(page, "Ready to post");
        Act(page, p => p.Find("form").Submit());
        // Only one row matches the Ready to post status.
        page.WaitForAssertion(() => Assert.Equal(["Bramble settlement Q2 2026"], RowNames(page)), Wait);

        SelectRow(page, "Bramble settlement Q2 2026");
        Confirm(page, "#bulk-post");

        // Once posted, the row no longer matches the still-applied Ready to post filter, so the
        // listing empties.
        page.WaitForAssertion(() => Assert.Empty(RowNames(page)), Wait);
        Assert.Equal(ClaimStatus.Posted, app.Store.Read(d => d.ClaimsAndSettlements.Single(c => c.Name == "Bramble settlement Q2 2026").Status));
    }

    [Theory]
    [InlineData("/harbour/claims-listing", "claim")]
    [InlineData("/harbour/settlements-listing", "settlement")]
    public void Reset_after_an_end_date_before_the_start_clears_the_message(string url, string item)
    {
        using var app = new AppHarness("Tessa Admin");
        var page = app.Open(url);
        // Rows appearing mark the end of loading, so the date inputs exist and keep the values
        // typed into them.
        page.WaitForAssertion(() => Assert.NotEmpty(RowNames(page)), Wait);
        // The message names claim or settlement according to the theory row.
        var message = $"The end date of the {item} must be after the start date";

        Act(page, p => p.Find("input[aria-label='Start date']").Change("2026-06-01"));
        Act(page, p => p.Find("input[aria-label='End date']").Change("2026-01-01"));
        Act(page, p => p.Find("form").Submit());
        page.WaitForAssertion(() => Assert.Contains(message, page.Markup), Wait);

        // The reset button clears the filters and the validation message without another submit.
        Act(page, p => p.Find("button[type=reset]").Click());
        page.WaitForAssertion(() => Assert.DoesNotContain(message, page.Markup), Wait);
    }

    [Fact]
    public void Outstanding_from_the_home_tile_means_the_raised_unsettled_statuses_in_the_currency()
    {
        using var app = new AppHarness("Tessa Admin");
        // The status and currency come from the query string. The wait also expects the URL to end
        // at the bare listing path, with no query string left.
        var page = app.Open("/harbour/claims-listing?status=Outstanding&currency=GBP");

        page.WaitForAssertion(() =>
        {
            Assert.Equal(["Alpha volume rebate Q3 2026", "Alpha volume rebate Q2 2026", "Alpha spring promotion 2026", "Alpha volume rebate Q1 2026"], RowNames(page));
            // Four Alpha rows are expected in this order for Outstanding in GBP.
            Assert.EndsWith("/harbour/claims-listing", app.Navigation.Uri);
        }, Wait);
    }

    [Fact]
    public void A_read_only_user_gets_the_permission_message_and_nothing_changes()
    {
        using var app = new AppHarness("Rita Reader");
        // The partnerId preset narrows the listing to the same two rows that the partner filter
        // gives in the first test.
        var page = app.Open("/harbour/claims-listing?partnerId=30000000-0000-0000-0000-000000000002");
        page.WaitForAssertion(() => Assert.Equal(["Bramble SPA Q3 2026", "Bramble SPA Q2 2026"], RowNames(page)), Wait);

        SelectRow(page, "Bramble SPA Q3 2026");
        Confirm(page, "#bulk-delete");

        // The permission message appears, and the store shows the claim was not soft-deleted
        // because DeletedOn stays null.
        page.WaitForAssertion(() => Assert.Contains(ClaimsManagement.Languages.General.Shared.BulkActionsPermissionError, page.Markup), Wait);
        Assert.Null(app.Store.Read(d => d.ClaimsAndSettlements.Single(c => c.Name == "Bramble SPA Q3 2026").DeletedOn));
    }

    [Fact]
    public void The_erp_download_exports_the_rows_of_the_last_search_and_hands_the_file_to_the_browser()
    {
        using var app = new AppHarness("Tessa Admin");
        // The name preset loads two rows. Alpha is then typed into the search bar without
        // submitting, so the last search is still the preset's.
        var page = app.Open("/harbour/claims-listing?name=Bramble");
        page.WaitForAssertion(() => Assert.Equal(2, RowNames(page).Count), Wait);
        Act(page, p => p.Find(".search-bar input").Input("Alpha"));

        Act(page, p => p.Find("#erp-download").Click());

        // bUnit's JSInterop records every call; exactly one triggerFileDownload call must be made.
        page.WaitForAssertion(() => Assert.Single(app.JSInterop.Invocations, i => i.Identifier == "triggerFileDownload"), Wait);
        // The stored download request's ItemIds are mapped back to names. The names are the two
        // preset rows, not Alpha rows, which shows the export used the last search.
        var exported = app.Store.Read(d => d.DownloadRequests.Single().ItemIds
            .Select(id => d.ClaimsAndSettlements.Single(c => c.Id == id).Name).Order().ToList());
        Assert.Equal(["Bramble SPA Q2 2026", "Bramble SPA Q3 2026"], exported);
    }

    /// <summary>
    /// Takes the first cell with no input, which skips the selection checkbox cell, and trims its
    /// text.
    /// </summary>
    private static List<string> RowNames(IRenderedComponent<App> page)
        => page.FindAll("tbody tr").Select(r => r.QuerySelectorAll("td").First(td => td.QuerySelector("input") is null).TextContent.Trim()).ToList();

    /// <summary>
    /// One event, retried until it reaches the current render: the layout and the filters re-render
    /// while they load, which can leave a found element's handler stale.
    /// </summary>
    private static void Act(IRenderedComponent<App> page, Action<IRenderedComponent<App>> action)
        => page.WaitForAssertion(() => action(page), Wait);

    /// <summary>
    /// Ticks the checkbox in the first row whose text contains the name.
    /// </summary>
    private static void SelectRow(IRenderedComponent<App> page, string name)
        => Act(page, p => p.FindAll("tbody tr").First(r => r.TextContent.Contains(name)).QuerySelector("input")!.Change(true));

    /// <summary>
    /// Opens the bulk action's modal and then clicks its prominent button to confirm.
    /// </summary>
    private static void Confirm(IRenderedComponent<App> page, string bulkButton)
    {
        Act(page, p => p.Find(bulkButton).Click());
        Act(page, p => p.Find(".modal button.eds-button--prominent").Click());
    }

    /// <summary>
    /// Clicks the partner filter's button, ticks the partner's checkbox inside that filter, and
    /// then clicks the same button again. The filter is applied only by a later form submit.
    /// </summary>
    private static void TickPartner(IRenderedComponent<App> page, string partner)
    {
        Act(page, p => FilterButton(p, ".multi-select-filter", "Search by partner").Click());
        Act(page, p => p.FindAll(".multi-select-filter label").First(l => l.TextContent.Contains(partner)).QuerySelector("input")!.Change(true));
        Act(page, p => FilterButton(p, ".multi-select-filter", "Search by partner").Click());
    }

    private static void PickStatus(IRenderedComponent<App> page, string status)
    {
        Act(page, p => FilterButton(p, ".single-select-filter", "Status").Click());
        Act(page, p => p.FindAll(".single-select-filter .filter-option").First(o => o.TextContent.Trim() == status).Click());
    }

    /// <summary>
    /// Matches the filter's direct-child buttons by label prefix, so any text after the label does
    /// not affect the match.
    /// </summary>
    private static IElement FilterButton(IRenderedComponent<App> page, string filter, string label)
        => page.FindAll($"{filter} > button").First(b => b.TextContent.Trim().StartsWith(label));
}
