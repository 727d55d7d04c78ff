/*
 * Drives the permission-group pages of the rendered client against the in-process server and its
 * in-memory store, then checks both the markup and the saved groups. Each test builds its own
 * harness, so store changes never reach another test. Arranging is done by writing to the store
 * before a page opens. Asserting either re-reads the page inside WaitForAssertion until it
 * matches, or reads the store after a submit. Row finds a table row by the text it contains.
 */
using AngleSharp.Dom;
using Bunit;
using ClaimsManagement.Client;
using ClaimsManagement.Tests.Infrastructure;
using static ClaimsManagement.Tests.Client.PageActions;
using General = ClaimsManagement.Languages.General.General;
using ManagePermissionGroupText = ClaimsManagement.Languages.Features.PermissionGroups.ManagePermissionGroup.ManagePermissionGroup;

namespace ClaimsManagement.Tests.Client;

public class PermissionGroupsTests
{
    /// <summary>
    /// Fixed keys that must match records seeded in the store; the lookups below use Single, so
    /// they throw if the seed lacks these keys.
    /// </summary>
    private static readonly Guid BuyersWrite = new("80000000-0000-0000-0000-000000000001");
    private static readonly Guid FinanceViewersRead = new("80000000-0000-0000-0000-000000000002");
    private static readonly Guid Harbour = new("10000000-0000-0000-0000-000000000001");
    private static readonly Guid Alpha = new("30000000-0000-0000-0000-000000000001");

    [Fact]
    public void Created_group_is_listed_with_its_user_count()
    {
        using var app = new AppHarness("Tessa Admin");
        var page = app.Open("/harbour/permission-group/create");
        // Waits for the user and partner tables to load; Row throws while a row is missing or
        // duplicated, which makes WaitForAssertion retry.
        page.WaitForAssertion(() => Assert.All(new[] { "Rita Reader", "Alpha Supplies" }, text => Row(page, text)), Wait);
        Do(page, () =>
        {
            page.Find("#name").Change("Rita Alpha writers");
            // Picks the write option by its localized text, so the test follows the resource
            // string rather than a fixed label.
            page.Find("form select").Change(General.WritePermission);
            page.Find("#claims-checkbox input").Change(true);
            Row(page, "Rita Reader").QuerySelector("input")!.Change(true);
            Row(page, "Alpha Supplies").QuerySelector("input")!.Change(true);
            page.Find("form#addPermissionGroupForm").Submit();
        });

        // The new group's row must show its name and a user count of 1, because exactly one user
        // was ticked.
        page.WaitForAssertion(() => Assert.Equal(["Rita Alpha writers", "1"], Row(page, "Rita Alpha writers").QuerySelectorAll("td").Select(c => c.TextContent.Trim())), Wait);
    }

    [Fact]
    public void Removing_a_users_write_group_takes_generate_out_of_their_menu()
    {
        using var admin = new AppHarness("Tessa Admin");
        using var writer = new AppHarness("Will Writer");
        // The writer also joins the read group before the write group is deleted, so the writer
        // still belongs to a group afterwards.
        admin.Store.Write(d => d.PermissionGroups.Single(g => g.Id == FinanceViewersRead).Users.Add(writer.UserKey));
        var page = admin.Open($"/harbour/permission-group/{BuyersWrite}");
        Do(page, () => page.Find("#delete-button").Click());
        // A group that still has users shows a warning in the confirmation panel before the delete
        // goes ahead.
        Do(page, () => Assert.Contains(ManagePermissionGroupText.GroupHasUsersAssignedWarning, page.Find("#confirm-deletion-panel").TextContent));
        Do(page, () => page.Find("#confirm-delete-button").Click());
        // After the delete, the listing must hold only the read group.
        page.WaitForAssertion(() => Assert.Equal(["Finance viewers (read)"], page.FindAll("tbody tr").Select(r => r.QuerySelector("td")!.TextContent)), Wait);

        // The writer's own stand-in now holds the groups the admin left.
        writer.Store.Write(d => d.PermissionGroups = admin.Store.Read(a => a.PermissionGroups.ToList()));
        // Each harness has its own server and store, so the menu is read only after the writer's
        // store holds the admin's changed groups.
        var menu = writer.Open("/harbour");
        Assert.DoesNotContain("Generate", menu.SubMenu("Claims", "Listing"));
    }

    [Fact]
    public void Ticking_all_partners_after_a_partner_search_saves_every_partner_of_the_tenant()
    {
        using var app = new AppHarness("Tessa Admin");
        app.Store.Write(d =>
        {
            var group = d.PermissionGroups.Single(g => g.Id == FinanceViewersRead);
            // Narrowing the group to one partner first means the select-all tick must add the
            // others, rather than find them already set.
            group.HasAccessToAllTradingPartners = false;
            group.TradingPartners = [Alpha];
        });
        // The expected list holds every partner of the tenant, ordered so that storage order does
        // not affect the comparison.
        var partners = app.Store.Read(d => d.TradingPartners.Where(p => p.TenantKey == Harbour).Select(p => p.Id).Order().ToList());
        var page = app.Open($"/harbour/permission-group/{FinanceViewersRead}");
        page.WaitForAssertion(() => Row(page, "Bramble Beverages"), Wait);

        // Finds the partner search box by the card that holds a known partner row, then filters
        // it, so select-all runs while only matching partners show.
        Do(page, () => page.FindAll("input.listing-search").Single(i => i.Closest(".rounded-xl")!.TextContent.Contains("Bramble Beverages")).Input("Alpha"));
        // The filter has taken effect once the unmatched partner is gone from the markup.
        page.WaitForAssertion(() => Assert.DoesNotContain("Bramble Beverages", page.Markup), Wait);
        page.On("#trading-partner-select-all", e => e.Change(true));
        page.On("form#addPermissionGroupForm", e => e.Submit());

        // The saved group must list every partner of the tenant, not only those the search left
        // visible.
        page.WaitForAssertion(() => Assert.Equal(partners, app.Store.Read(d => d.PermissionGroups.Single(g => g.Id == FinanceViewersRead).TradingPartners.Order().ToList())), Wait);
    }

    [Fact]
    public void Creating_a_group_for_all_partners_after_a_partner_search_saves_every_partner_of_the_tenant()
    {
        using var app = new AppHarness("Tessa Admin");
        var partners = app.Store.Read(d => d.TradingPartners.Where(p => p.TenantKey == Harbour).Select(p => p.Id).Order().ToList());
        var page = app.Open("/harbour/permission-group/create");
        page.WaitForAssertion(() => Row(page, "Bramble Beverages"), Wait);

        Do(page, () => page.FindAll("input.listing-search").Single(i => i.Closest(".rounded-xl")!.TextContent.Contains("Bramble Beverages")).Input("Alpha"));
        page.WaitForAssertion(() => Assert.DoesNotContain("Bramble Beverages", page.Markup), Wait);
        Do(page, () =>
        {
            page.Find("#name").Change("All partners");
            page.Find("#claims-checkbox input").Change(true);
            // Ticks the all-partners checkbox, found by its localized label.
            page.FindAll("div.checkbox").Single(c => c.TextContent.Contains(ClaimsManagement.Languages.General.Shared.AppliesAllTradingPartners)).QuerySelector("input")!.Change(true);
        });
        page.On("form#addPermissionGroupForm", e => e.Submit());

        // The new group is looked up by name, because its key is only known to the store.
        page.WaitForAssertion(() => Assert.Equal(partners, app.Store.Read(d => d.PermissionGroups.Single(g => g.Name == "All partners").TradingPartners.Order().ToList())), Wait);
    }

    /// <summary>
    /// Single throws on zero or several matches, so the text must be unique among rows; inside
    /// WaitForAssertion that throw becomes a retry.
    /// </summary>
    private static IElement Row(IRenderedComponent<App> page, string text)
        => page.FindAll("tr").Single(r => r.TextContent.Contains(text));
}
