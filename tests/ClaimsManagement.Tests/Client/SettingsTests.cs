using Bunit;
using ClaimsManagement.Shared.Features.Manage.ManageClaim;
using ClaimsManagement.Shared.Features.Shared;
using ClaimsManagement.Tests.Infrastructure;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using static ClaimsManagement.Tests.Client.PageActions;

namespace ClaimsManagement.Tests.Client;

public class SettingsTests
{
    /// <summary>
    /// The pages reload their settings each time the layout passes the tenant down, the last time
    /// when the menu is built, and these loads overlap: the field shows when the first ends, and a
    /// later one would put back the stored values. Edit only once the menu is built and the page
    /// has stopped re-rendering.
    /// </summary>
    private static void AppLoaded(IRenderedComponent<ClaimsManagement.Client.App> page, string field)
    {
        page.WaitForAssertion(() =>
        {
            Assert.Contains(page.FindAll(".navigation__links button"), b => b.TextContent == "Config");
            page.Find(field);
        }, Wait);
        int renders;
        do
        {
            renders = page.RenderCount;
            Thread.Sleep(500);
        }
        while (renders != page.RenderCount);
    }

    [Fact]
    public void Saving_a_tax_code_offers_it_among_the_claims_tax_choices()
    {
        using var app = new AppHarness("Tessa Admin");
        var page = app.Open("/harbour/settings");

        AppLoaded(page, "#taxCodeInput");
        page.On("#taxCodeInput", e => e.Change("VAT5"));
        page.On("#taxRateInput", e => e.Change("5"));
        page.On("#add-tax-code-and-rate", e => e.Click());
        page.On("#tenantSettingsForm", e => e.Submit());

        page.WaitForAssertion(() => Assert.Contains("Settings saved.", page.Markup), Wait);
        // The claim's tax choices come with it from the stand-in.
        var claimId = app.Store.Read(d => d.ClaimsAndSettlements
            .First(c => !c.IsSettlement && c.TenantKey == d.Tenants.Single(t => t.TenantIdentifier == AppHarness.Harbour).Key).Id);
        var claim = app.Services.GetRequiredService<IMediator>().Send(new GetClaimRequest(claimId)).GetAwaiter().GetResult();
        Assert.Equal(5m, claim.Payload!.TenantDetails.TaxValues["VAT5"]);
    }

    [Fact]
    public void A_partner_left_empty_shows_the_tenants_frequency_as_inherited()
    {
        using var app = new AppHarness("Tessa Admin");
        var page = app.Open("/harbour/settings-hierarchy");

        AppLoaded(page, "select[name=frequency]");
        page.On("select[name=frequency]", e => e.Change(((int)GenerationFrequency.Annually).ToString()));
        page.On("#EditSettingsForm", e => e.Submit());
        page.WaitForAssertion(() => Assert.Contains("Settings saved", page.Markup), Wait);

        page.On("#partner-name", e => e.Input("Alpha"));
        page.On(".auto-fill-search__dropdown button", e => e.Click());

        page.WaitForAssertion(() =>
        {
            var frequency = page.Find("select[name=frequency]");
            Assert.Equal(((int)GenerationFrequency.Annually).ToString(), frequency.GetAttribute("value"));
            Assert.True(frequency.HasAttribute("disabled"));
        }, Wait);
    }
}
