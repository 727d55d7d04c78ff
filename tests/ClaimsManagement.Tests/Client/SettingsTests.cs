using Bunit;
using ClaimsManagement.Shared.Features.Manage.ManageClaim;
using ClaimsManagement.Shared.Features.Shared;
using ClaimsManagement.Tests.Infrastructure;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace ClaimsManagement.Tests.Client;

public class SettingsTests
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    /// <summary>
    /// The pages reload their settings each time the layout passes the tenant down, the last time
    /// when the menu is built: edit only after that.
    /// </summary>
    private static void AppLoaded(IRenderedComponent<ClaimsManagement.Client.App> page, string field)
        => page.WaitForAssertion(() =>
        {
            Assert.Contains(page.FindAll(".navigation__links button"), b => b.TextContent == "Config");
            page.Find(field);
        }, Wait);

    [Fact]
    public void Saving_a_tax_code_offers_it_among_the_claims_tax_choices()
    {
        using var app = new AppHarness("Tessa Admin");
        var page = app.Open("/harbour/settings");

        AppLoaded(page, "#taxCodeInput");
        page.Find("#taxCodeInput").Change("VAT5");
        page.Find("#taxRateInput").Change("5");
        page.Find("#add-tax-code-and-rate").Click();
        page.Find("#tenantSettingsForm").Submit();

        page.WaitForAssertion(() => Assert.Contains("Settings saved.", page.Markup), Wait);
        // The claim page is not in this build; its tax choices come with the claim from the stand-in.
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
        page.Find("select[name=frequency]").Change(((int)GenerationFrequency.Annually).ToString());
        page.Find("#EditSettingsForm").Submit();
        page.WaitForAssertion(() => Assert.Contains("Settings saved", page.Markup), Wait);

        page.Find("#partner-name").Input("Alpha");
        page.WaitForAssertion(() => page.Find(".auto-fill-search__dropdown button").Click(), Wait);

        page.WaitForAssertion(() =>
        {
            var frequency = page.Find("select[name=frequency]");
            Assert.Equal(((int)GenerationFrequency.Annually).ToString(), frequency.GetAttribute("value"));
            Assert.True(frequency.HasAttribute("disabled"));
        }, Wait);
    }
}
