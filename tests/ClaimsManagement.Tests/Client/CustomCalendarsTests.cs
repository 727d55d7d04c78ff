/*
 * Drives the custom-calendar pages and the PeriodsListing component through bUnit, with one
 * AppHarness per test, and checks the results both in the rendered markup and in the harness's
 * store. The page tests open a route, act through page.On and wait with PageActions.Wait, because
 * the pages load and re-render asynchronously. The component tests render PeriodsListing directly
 * on a CustomCalendar instance and read that instance's Periods straight after the clicks. The
 * collection attribute puts this class in the same xUnit collection as GenerateTests, so their
 * tests never run in parallel.
 */
using Bunit;
using ClaimsManagement.Client;
using ClaimsManagement.Client.Features.CustomCalendars.Shared;
using ClaimsManagement.Server.Store;
using ClaimsManagement.Shared.Features.CustomCalendars.Shared;
using ClaimsManagement.Shared.Features.Shared;
using ClaimsManagement.Tests.Infrastructure;

namespace ClaimsManagement.Tests.Client;

[Collection(nameof(PageActions))]
public class CustomCalendarsTests
{
    /// <summary>
    /// Ids of records that the harness's store already holds: the Harbour tenant, its calendar
    /// Retail445 (shown as Retail 4-4-5 2026) and the settings node BrambleSettings, whose calendar
    /// reference the delete test reads afterwards.
    /// </summary>
    private static readonly Guid Harbour = Guid.Parse("10000000-0000-0000-0000-000000000001");
    private static readonly Guid Retail445 = Guid.Parse("60000000-0000-0000-0000-000000000001");
    private static readonly Guid BrambleSettings = Guid.Parse("50000000-0000-0000-0000-000000000002");

    [Fact]
    public void Creating_a_calendar_with_three_periods_lists_it_with_its_end_date()
    {
        using var app = new AppHarness("Tessa Admin");
        var page = app.Open("/harbour/calendar/create");

        // Saving waits for the tenant, as the page's Save button does.
        page.WaitForElement("#save-calendar:not([disabled])", PageActions.Wait);
        // The calendar starts on 1 Jan 2027, so the single period ending 31 Jan covers January and
        // the bulk step continues from 1 Feb.
        page.On("#name", e => e.Change("FY27 Q1"));
        page.On("#start-date", e => e.Change("2027-01-01"));
        AddPeriods(page, "#add-period", "Jan", "2027-01-31");
        // The wait for exactly three rows below means the bulk step up to 31 Mar must add two
        // periods after January's.
        AddPeriods(page, "#bulk-add-periods", "M", "2027-03-31");
        page.WaitForAssertion(() => Assert.Equal(3, page.FindAll("#periods-listing tbody tr").Count), PageActions.Wait);
        page.On("#create-calendar-form", e => e.Submit());

        // A successful submit navigates to the calendars listing, so the URL check is also the
        // sign that the save went through.
        page.WaitForAssertion(() => Assert.EndsWith("/harbour/calendars", app.Navigation.Uri), PageActions.Wait);
        // The calendar's end date is its last period's end, 31 Mar 2027, which the listing prints
        // as Mar 31, 2027.
        page.WaitForAssertion(() => Assert.Contains(page.FindAll("tbody tr"), row => row.TextContent.Contains("FY27 Q1") && row.TextContent.Contains("Mar 31, 2027")), PageActions.Wait);
    }

    /// <summary>
    /// Serves both the single and the bulk dialog, which share the label and end-date inputs and
    /// #modal-save. Waiting for #eds-modal to disappear confirms the save was accepted and the
    /// dialog closed before the next opener is clicked.
    /// </summary>
    private static void AddPeriods(IRenderedComponent<App> page, string opener, string label, string endDate)
    {
        page.On(opener, e => e.Click());
        page.On("#add-periods-label", e => e.Change(label));
        page.On("#add-periods-end-date", e => e.Change(endDate));
        page.On("#modal-save", e => e.Click());
        page.WaitForAssertion(() => Assert.Empty(page.FindAll("#eds-modal")), PageActions.Wait);
    }

    [Fact]
    public void Deleting_a_referenced_calendar_with_a_replacement_moves_the_reference()
    {
        using var app = new AppHarness("Tessa Admin");
        // The replacement belongs to the same tenant and runs from 2026 to the end of 2027. This
        // gives the delete dialog a calendar that it can offer as the radio option.
        var replacement = Guid.NewGuid();
        app.Store.Write(data => data.CustomCalendars.Add(new CustomCalendarEntity
        {
            Id = replacement, TenantKey = Harbour, Name = "Retail 2027", StartDate = new DateOnly(2026, 1, 1),
            Periods = [new CalendarPeriodEntity { Label = "Y", EndDate = new DateOnly(2027, 12, 31) }],
        }));
        var page = app.Open($"/harbour/calendar/{Retail445}");

        // The :not([disabled]) selector holds the click until the page has loaded enough to enable
        // Delete.
        page.On("#delete-calendar:not([disabled])", e => e.Click());
        page.WaitForAssertion(() => Assert.Contains("delete the calendar Retail 4-4-5 2026", page.Find("[role=dialog] p").TextContent), PageActions.Wait);
        // The radio is the replacement choice. The next wait holds the confirm click until the
        // rendered dialog shows the radio as checked.
        page.On("[role=dialog] input[type=radio]", e => e.Change(true));
        page.WaitForAssertion(() => Assert.True(page.Find("[role=dialog] input[type=radio]").HasAttribute("checked")), PageActions.Wait);
        page.On("[role=dialog] .eds-button--prominent:not([disabled])", e => e.Click());

        // The deletion is checked in the store: FindCalendar returns null. The settings node keeps
        // UseCustomCalendar but now points at the replacement id.
        page.WaitForAssertion(() => Assert.Null(app.Store.Read(data => data.FindCalendar(Harbour, Retail445))), PageActions.Wait);
        var node = app.Store.Read(data => data.SettingsNodes.Single(n => n.Id == BrambleSettings));
        Assert.Equal((GenerationFrequency.UseCustomCalendar, replacement), (node.Frequency, node.CustomCalendar));
    }

    [Fact]
    public void Bulk_periods_follow_the_template_to_the_end_date_and_skip_end_dates_already_there()
    {
        using var app = new AppHarness("Tessa Admin");
        var calendar = new CustomCalendar("c", new DateOnly(2027, 1, 1), [new CalendarPeriod("Old", new DateOnly(2027, 1, 28))]);
        // The component is bound to this calendar instance, so the assertion below reads the same
        // Periods list that the dialog's save changed.
        var listing = app.Render<PeriodsListing>(p => p.Add(l => l.Calendar, calendar));

        listing.Find("#bulk-add-periods").Click();
        listing.Find("#add-periods-label").Change("P");
        // The template select takes the enum's integer value as its option value.
        listing.Find("select[name=add-periods-template]").Change(((int)CalendarTemplate.FourFourFiveCalendar).ToString());
        listing.Find("#add-periods-start-date").Change("2027-01-01");
        listing.Find("#add-periods-end-date").Change("2027-03-31");
        listing.Find("#modal-save").Click();

        // 4, 4 and 5 weeks from 1 Jan, the last cut at the end date; 28 Jan is kept as it was.
        Assert.Equal(
            [("Old", new DateOnly(2027, 1, 28)), ("P2", new DateOnly(2027, 2, 25)), ("P3", new DateOnly(2027, 3, 31))],
            calendar.Periods.Select(p => (p.Label, p.EndDate)));
    }

    /// <summary>
    /// Each row must be refused against a calendar starting 1 Jan 2027 that already has a period
    /// ending 31 Jan. For the last row, ten years from the start is 1 Jan 2037, so 2 Jan 2037 is
    /// one day past the limit.
    /// </summary>
    [Theory]
    [InlineData("", "2027-02-28")]         // no label
    [InlineData("P", "2027-01-31")]        // an end date the calendar has
    [InlineData("P", "2026-12-31")]        // before the calendar starts
    [InlineData("P", "2037-01-02")]        // more than ten years after the start
    public void A_single_period_the_rules_refuse_is_not_added(string label, string endDate)
    {
        using var app = new AppHarness("Tessa Admin");
        var calendar = new CustomCalendar("c", new DateOnly(2027, 1, 1), [new CalendarPeriod("Jan", new DateOnly(2027, 1, 31))]);
        var listing = app.Render<PeriodsListing>(p => p.Add(l => l.Calendar, calendar));

        listing.Find("#add-period").Click();
        listing.Find("#add-periods-label").Change(label);
        listing.Find("#add-periods-end-date").Change(endDate);
        listing.Find("#modal-save").Click();

        // A refused save changes nothing and leaves the dialog open, so #modal-save is still
        // rendered.
        Assert.Single(calendar.Periods);
        Assert.NotEmpty(listing.FindAll("#modal-save"));
    }
}
