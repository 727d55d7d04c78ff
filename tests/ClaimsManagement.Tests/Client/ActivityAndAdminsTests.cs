/*
 * Drives the client through page tests on the seeded Harbour tenant: the activity log's event
 * filter, time display and row links, saving lead collaborators, and promoting a user to tenant
 * admin. Each test starts its own AppHarness as a named seeded user, opens a route, acts on the
 * rendered markup, and checks both the markup and the store through Store.Read. Expected row
 * counts are read from the store, not fixed, so they follow the seed. Settle polls the markup
 * until it stops changing, so later loads cannot undo an action.
 */
using Bunit;
using ClaimsManagement.Client;
using ClaimsManagement.Server.Store;
using ClaimsManagement.Shared.Features.Permissions;
using ClaimsManagement.Shared.Features.Shared;
using ClaimsManagement.Tests.Infrastructure;
using static ClaimsManagement.Tests.Client.PageActions;

namespace ClaimsManagement.Tests.Client;

public class ActivityAndAdminsTests
{
    /// <summary>
    /// Key of the seeded Harbour tenant; activity counts filter on it so other tenants' rows don't
    /// change the expected numbers.
    /// </summary>
    private static readonly Guid HarbourKey = Guid.Parse("10000000-0000-0000-0000-000000000001");
    /// <summary>
    /// Id of the Alpha Supplies partner, whose LeadCollaboratorUserIds the collaborators test reads
    /// back.
    /// </summary>
    private static readonly Guid AlphaSupplies = Guid.Parse("30000000-0000-0000-0000-000000000001");

    [Fact]
    public void An_event_filter_narrows_the_activity_log()
    {
        using var app = new AppHarness("Tessa Admin");
        var page = app.Open("/harbour/activity-listing");
        // The unfiltered log should show one row per Harbour activity, counted straight from the
        // store.
        var all = app.Store.Read(d => d.Activities.Count(a => a.TenantKey == HarbourKey));
        page.WaitForAssertion(() => Assert.Equal(all, page.FindAll("tbody tr").Count), Wait);
        // Settling first keeps a re-render from a late load from wiping out the filter choice made
        // next.
        Settle(page);

        // Opens the single-select event filter, picks the option, then submits the filter form.
        page.On(".single-select-filter > button", e => e.Click());
        Do(page, () => page.FindAll(".single-select-filter .filter-option").Single(o => o.TextContent == "Claim comment added").Click());
        page.On("form.filter-container", e => e.Submit());

        // Expected filtered count, taken the same way but only for ClaimCommentAdded events.
        var comments = app.Store.Read(d => d.Activities.Count(a => a.TenantKey == HarbourKey && a.Event == ActivityLogEvent.ClaimCommentAdded));
        page.WaitForAssertion(() =>
        {
            Assert.Equal("Claim comment added", page.Find("tbody tr td").TextContent);
            Assert.Equal(comments, page.FindAll("tbody tr").Count);
        });
        // Without this the test would pass even if every activity were a comment and the filter
        // narrowed nothing.
        Assert.True(comments < all);

        // Reset clears the filter, so the full count must come back.
        page.On("form.filter-container button[type=reset]", e => e.Click());
        page.WaitForAssertion(() => Assert.Equal(all, page.FindAll("tbody tr").Count));
    }

    [Fact]
    public void Activity_and_calendar_times_read_in_GMT_in_a_browser_outside_it()
    {
        // The browser's time zone is the process's here; test collections run one at a time.
        var zone = Environment.GetEnvironmentVariable("TZ");
        // Sets a zone far from GMT; ClearCachedData makes TimeZoneInfo.Local pick up the new TZ.
        Environment.SetEnvironmentVariable("TZ", "Pacific/Auckland");
        TimeZoneInfo.ClearCachedData();
        try
        {
            using var app = new AppHarness("Tessa Admin");
            // Latest Harbour activity and first Harbour calendar's creation time, expected on the
            // pages in the "R" (RFC 1123) pattern.
            var (activity, calendar) = app.Store.Read(d => (d.Activities.Where(a => a.TenantKey == HarbourKey).Max(a => a.Timestamp),
                d.CustomCalendars.First(c => c.TenantKey == HarbourKey).CreatedAt));
            var page = app.Open("/harbour/activity-listing");
            page.WaitForAssertion(() => Assert.Contains(page.FindAll("tbody tr td p"), p => p.TextContent == activity.ToString("R")), Wait);

            app.Navigation.NavigateTo("/harbour/calendars");
            page.WaitForAssertion(() => Assert.Contains(page.FindAll("tbody tr td p"), p => p.TextContent == calendar.ToString("R")), Wait);
        }
        finally
        {
            // Restores the previous TZ (a null value removes the variable) and clears the cache
            // again, so later tests see the original zone.
            Environment.SetEnvironmentVariable("TZ", zone);
            TimeZoneInfo.ClearCachedData();
        }
    }

    [Fact]
    public void Activity_rows_open_the_listing_the_settlement_or_the_calendars_they_are_about()
    {
        using var app = new AppHarness("Tessa Admin");
        var claim = app.Store.Read(d => d.ClaimsAndSettlements.First(c => c.TenantKey == HarbourKey && !c.IsSettlement));
        var settlementId = app.Store.Read(d => d.Activities.First(a => a.Event == ActivityLogEvent.SettlementPosted).ClaimOrSettlementId);
        // Adds a ClaimCreated entry carrying a name query, so its row should open the claims
        // listing filtered by that name.
        app.Store.Write(d => d.LogActivity(HarbourKey, app.UserKey, ActivityLogEvent.ClaimCreated, claim, urlData: $"name={Uri.EscapeDataString(claim.Name)}"));
        var visited = new List<string>();
        // Every location is recorded, so a navigation still counts even if the app moves on
        // afterwards.
        app.Navigation.LocationChanged += (_, e) => visited.Add(e.Location);
        var page = app.Open("/harbour/activity-listing");

        // Each pair is a row's event text and the path its click must reach.
        foreach (var (row, path) in new[]
        {
            ("Claim created", $"/harbour/claims-listing?name={Uri.EscapeDataString(claim.Name)}"),
            ("Settlement posted", $"/harbour/settlement/{settlementId}"),
            ("Custom calendar created", "/harbour/calendars"),
        })
        {
            // Each row takes the app away from the log, so the log is opened again for the next one.
            Settle(page);
            app.Navigation.NavigateTo("/harbour/activity-listing");
            page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll("tbody tr")), Wait);
            Settle(page);
            // Clicks the first row whose first cell is the event name.
            Do(page, () => page.FindAll("tbody tr").First(r => r.QuerySelector("td")!.TextContent == row).Click());
            // EndsWith because recorded locations are absolute URIs.
            page.WaitForAssertion(() => Assert.Contains(visited, v => v.EndsWith(path)));
        }
    }

    [Fact]
    public void Saved_lead_collaborators_are_read_back()
    {
        using var app = new AppHarness("Tessa Admin");
        var page = app.Open("/harbour");
        page.WaitForAssertion(() => Assert.Contains("Hello Tessa", page.Markup), Wait);

        // Reopens the collaborators page on Alpha Supplies; used before the save and again after
        // it.
        void OpenAlphaSupplies()
        {
            app.Navigation.NavigateTo("/harbour/collaborators");
            page.WaitForElement("#partner-name");
            Settle(page);
            page.On("#partner-name", e => e.Input("Alpha"));
            page.WaitForAssertion(() => page.FindAll("li[role=option] button").Single(b => b.TextContent == "Alpha Supplies").Click());
            // Alpha Supplies lists two rows.
            page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tbody tr").Count));
        }

        OpenAlphaSupplies();
        Do(page, () => page.FindAll("tbody tr").Single(r => r.TextContent.Contains("Carl Contributor")).QuerySelector("input")!.Change(true));
        // Checking one more row gives two selected, so one row starts out selected.
        page.WaitForAssertion(() => Assert.Contains("2 selected", page.Markup));
        Do(page, () => page.FindAll("button").Single(b => b.TextContent == "Save").Click());
        // The save stored both selected users as lead collaborators.
        page.WaitForAssertion(() => Assert.Equal(2, app.Store.Read(d => d.FindPartner(HarbourKey, AlphaSupplies)!.LeadCollaboratorUserIds.Count)));

        // Leaving and coming back makes the page read the saved state again, not its in-memory
        // selection.
        app.Navigation.NavigateTo("/harbour");
        page.WaitForAssertion(() => Assert.Contains("Hello Tessa", page.Markup));
        OpenAlphaSupplies();
        page.WaitForAssertion(() => Assert.All(page.FindAll("tbody tr input"), i => Assert.True(i.HasAttribute("checked"))));
    }

    [Fact]
    public void The_platform_admin_makes_a_user_a_tenant_admin()
    {
        using var app = new AppHarness("Paula Platform");
        var page = app.Open("/harbour");
        page.WaitForAssertion(() => Assert.Contains("Hello Paula", page.Markup), Wait);
        app.Navigation.NavigateTo("/harbour/admin-users");
        // The admin list starts with one row selected.
        page.WaitForAssertion(() => Assert.Contains("1 selected", page.Markup));
        Settle(page);
        // An empty search box means every user is listed, so Rita Reader's row can be found.
        page.WaitForAssertion(() => Assert.Empty(page.Find("input.listing-search").GetAttribute("value") ?? ""));

        Do(page, () => page.FindAll("tbody tr").Single(r => r.TextContent.Contains("Rita Reader")).QuerySelector("input")!.Change(true));
        page.WaitForAssertion(() => Assert.Contains("2 selected", page.Markup));
        page.On("#save-button", e => e.Click());

        // A successful save returns to the tenant home.
        page.WaitForAssertion(() => Assert.EndsWith("/harbour", app.Navigation.Uri));
        var types = app.Store.Read(d => d.Users.Where(u => u.Name is "Rita Reader" or "Tessa Admin" or "Will Writer")
            .ToDictionary(u => u.Name, u => d.UserTypeIn(u.Key, HarbourKey)));
        Assert.Equal(UserType.TenantAdmin, types["Rita Reader"]);
        Assert.Equal(UserType.TenantAdmin, types["Tessa Admin"]);
        // A user left unselected keeps the User type.
        Assert.Equal(UserType.User, types["Will Writer"]);
    }

    /// <summary>Waits until the page stops re-rendering (its loads run again as the cascaded tenant settles).</summary>
    private static void Settle(IRenderedComponent<App> page)
    {
        // Sleeps 200 ms per pass and counts consecutive passes with unchanged markup; any change
        // resets the count to 0, so it ends after three stable reads in a row, about 600 ms
        // without a render.
        for (var (markup, still) = ("", 0); still < 3; Thread.Sleep(200))
        {
            (markup, still) = (page.Markup, markup == page.Markup ? still + 1 : 0);
        }
    }
}
