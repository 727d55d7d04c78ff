/*
 * Tests the claim and settlement payment pages: adding a payment, allocating one to an item from
 * the drawer, resetting a status search, and the status pill colours. Each theory row runs the
 * claim or the settlement variant with the same steps, writing payments into the harness store
 * with IsSettlement set to match the page. Row finds the single table row that carries a
 * reference, and Drawer finds the one drawer not hidden.
 */
using AngleSharp.Dom;
using Bunit;
using ClaimsManagement.Client;
using ClaimsManagement.Client.Features.Payments.PaymentsListing.Helpers;
using ClaimsManagement.Server.Store;
using ClaimsManagement.Shared.Features.Shared;
using ClaimsManagement.Tests.Infrastructure;
using static ClaimsManagement.Tests.Client.PageActions;

namespace ClaimsManagement.Tests.Client;

public class PaymentsTests
{
    private static readonly Guid Harbour = new("10000000-0000-0000-0000-000000000001");
    private static readonly Guid Alpha = new("30000000-0000-0000-0000-000000000001");

    [Theory]
    [InlineData("add-claim-payment", "claims-payments")]
    [InlineData("add-settlement-payment", "settlements-payments")]
    public void Added_payment_is_listed_as_not_allocated(string addPage, string listing)
    {
        using var app = new AppHarness("Will Writer");
        var page = app.Open($"/harbour/{addPage}");
        Do(page, () =>
        {
            page.Find("#payment-value").Change("1500");
            page.Find("#payment-reference").Change("PAY-T-1");
            // Typing the partner name fills the dropdown. The option is clicked in a separate step
            // once it has rendered.
            page.Find("#partner-name").Input("Alpha");
        });
        Do(page, () => page.Find("li[role=option] button").Click());
        // Both payment pages submit through the form with id addClaimForm.
        Do(page, () => page.Find("form#addClaimForm").Submit());

        page.WaitForAssertion(() => Assert.Contains("Not allocated", Row(page, "PAY-T-1").TextContent), Wait);
        // Saving returns to the matching payments listing.
        Assert.EndsWith(listing, app.Navigation.Uri);
    }

    [Theory]
    [InlineData("claims-payments", false, "Alpha spring promotion 2026")]
    [InlineData("settlements-payments", true, "Alpha settlement Q3 2026")]
    public void Allocating_a_payment_shows_it_allocated(string listing, bool isSettlement, string item)
    {
        using var app = new AppHarness("Will Writer");
        // Status is left unset. The last check reads Status from this same instance, so allocating
        // must change the object that was added to the store.
        var payment = new PaymentEntity
        {
            Id = Guid.NewGuid(), TenantKey = Harbour, IsSettlement = isSettlement, Reference = "PAY-T-2",
            TradingPartnerId = Alpha, Value = 500m, DateReceived = new DateOnly(2026, 12, 1), CurrencyCode = "GBP",
        };
        app.Store.Write(d => d.Payments.Add(payment));
        var page = app.Open($"/harbour/{listing}");

        // The span inside the row's button opens the allocation drawer.
        Do(page, () => Row(page, "PAY-T-2").QuerySelector("button span")!.Click());
        Do(page, () => Drawer(page).QuerySelectorAll("tr").Single(r => r.TextContent.Contains(item)).QuerySelector("input")!.Change(true));
        Do(page, () => Drawer(page).QuerySelectorAll("button").Single(b => b.TextContent == "Save").Click());

        // Keeps only the item-name cell and a status cell ending in llocated, which expects the
        // row to show the item followed by Allocated.
        page.WaitForAssertion(() => Assert.Equal([item, "Allocated"], Row(page, "PAY-T-2").QuerySelectorAll("td").Select(c => c.TextContent.Trim()).Where(t => t == item || t.EndsWith("llocated"))), Wait);
        Assert.Equal(PaymentStatus.Allocated, app.Store.Read(_ => payment.Status));
    }

    [Theory]
    [InlineData("claims-payments", false)]
    [InlineData("settlements-payments", true)]
    public void Reset_after_a_status_search_lists_payments_of_every_status_again(string listing, bool isSettlement)
    {
        using var app = new AppHarness("Will Writer");
        app.Store.Write(d => d.Payments.Add(new PaymentEntity
        {
            Id = Guid.NewGuid(), TenantKey = Harbour, IsSettlement = isSettlement, Reference = "PAY-T-3",
            TradingPartnerId = Alpha, Value = 500m, DateReceived = new DateOnly(2026, 12, 1), CurrencyCode = "GBP",
        }));
        var page = app.Open($"/harbour/{listing}");
        // Row throws unless exactly one row matches, so this wait retries until the payment is
        // listed.
        page.WaitForAssertion(() => Row(page, "PAY-T-3"), Wait);

        page.On(".single-select-filter > button", e => e.Click());
        Do(page, () => page.FindAll(".filter-option").Single(b => b.TextContent.Trim() == "Allocated").Click());
        // Submitting the form that contains the reset button applies the Allocated filter, which
        // hides the payment.
        page.On("button[type=reset]", e => e.Closest("form")!.Submit());
        page.WaitForAssertion(() => Assert.DoesNotContain("PAY-T-3", page.Markup), Wait);
        // Reset clears the status filter, and the payment is listed again.
        page.On("button[type=reset]", e => e.Click());

        page.WaitForAssertion(() => Row(page, "PAY-T-3"), Wait);
    }

    [Fact]
    public void Status_pill_colour_follows_each_status_and_defaults_to_allocated()
    {
        Assert.Equal("bg-green-10 border border-green-40", PaymentStatusColourHelper.GetPaymentStatusPillColour(PaymentStatus.Allocated));
        Assert.Equal("bg-blue-10 border border-blue-40", PaymentStatusColourHelper.GetPaymentStatusPillColour(PaymentStatus.PartiallyAllocated));
        Assert.Equal("border border-steel-20", PaymentStatusColourHelper.GetPaymentStatusPillColour(PaymentStatus.Unallocated));
        // 99 is outside the enum's named values and gets the same colours as Allocated.
        Assert.Equal("bg-green-10 border border-green-40", PaymentStatusColourHelper.GetPaymentStatusPillColour((PaymentStatus)99));
    }

    /// <summary>
    /// Single fails the test unless the reference appears in exactly one row.
    /// </summary>
    private static IElement Row(IRenderedComponent<App> page, string reference)
        => page.FindAll("tr").Single(r => r.TextContent.Contains(reference));

    /// <summary>
    /// The drawer elements stay in the markup, so the one without the hidden attribute is the open
    /// one.
    /// </summary>
    private static IElement Drawer(IRenderedComponent<App> page)
        => page.FindAll("aside.drawer").Single(a => !a.HasAttribute("hidden"));
}
