/*
 * Checks start-up routing: an anonymous user is sent to sign in, a tenant admin sees the tenant
 * home with the config menu, and admin pages opened straight at their address are not redirected
 * away.
 */
using Bunit;
using ClaimsManagement.Tests.Infrastructure;

namespace ClaimsManagement.Tests.Client;

public class StartTests
{
    [Fact]
    public void Anonymous_user_is_sent_to_sign_in()
    {
        using var app = new AppHarness(null);

        var page = app.Open("/harbour");

        // With no user, the token provider asks for a redirect, and navigation is expected to end
        // on the sign-in route; 15 seconds allows for a slow first render.
        page.WaitForAssertion(() => Assert.EndsWith("authentication/login", app.Navigation.Uri), TimeSpan.FromSeconds(15));
    }

    [Fact]
    public void Tenant_admin_sees_the_home_dashboard_from_the_store_and_the_config_menu()
    {
        using var app = new AppHarness("Tessa Admin");

        var page = app.Open("/harbour");

        page.WaitForAssertion(() =>
        {
            Assert.Contains("Hello Tessa", page.Markup);
            Assert.Contains("Config", page.Markup);
            Assert.Contains("Recent Activity", page.Markup);
        }, TimeSpan.FromSeconds(15));
    }

    /// <summary>As on a reload or a bookmark: the page is opened before the layout has the tenant.</summary>
    [Theory]
    [InlineData("/harbour/collaborators")]
    [InlineData("/harbour/workflow/groups/create")]
    [InlineData("/harbour/workflow/groups/70000000-0000-0000-0000-000000000001")]
    public void An_admin_page_opened_at_its_address_stays_open(string url)
    {
        using var app = new AppHarness("Tessa Admin");

        var page = app.Open(url);

        page.WaitForAssertion(() => Assert.Contains("Config", page.Markup), TimeSpan.FromSeconds(15));
        // Once the config menu has rendered, the address must still be the one that was opened.
        Assert.EndsWith(url, app.Navigation.Uri);
    }
}
