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
}
