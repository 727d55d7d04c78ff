/*
 * Drives the whole client app through AppHarness as different users and checks what follows from
 * their tenants and permissions: the profile menu's tenant list and switching, the header menu's
 * entries, the redirect from an address naming a tenant the user lacks, and how the permissions
 * and feature-flag services answer a refused request or a signed-out user. Page checks poll with
 * WaitForAssertion for up to PageActions.Wait, because data arrives as the app's calls return.
 */
using Bunit;
using ClaimsManagement.Client.Features.Permissions;
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Client.Infrastructure.FeatureFlags;
using ClaimsManagement.Shared.Features.Permissions;
using ClaimsManagement.Shared.Infrastructure.FeatureFlags;
using ClaimsManagement.Tests.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using static ClaimsManagement.Tests.Client.PageActions;

namespace ClaimsManagement.Tests.Client;

public class TenantPickerAndMenuTests
{
    [Fact]
    public void Picker_lists_the_users_tenants_and_the_menu_follows_permissions()
    {
        // The platform admin's harness is disposed when this block ends, before the reader's
        // harness is built, so the two apps never run at once.
        using (var platformAdmin = new AppHarness("Paula Platform"))
        {
            var page = platformAdmin.Open("/");
            page.WaitForAssertion(() =>
            {
                // The panel is opened only while it is not shown, so a retry while the tenant list
                // is still loading does not click the toggle a second time.
                if (page.FindAll(".profile-menu__panel").Count == 0)
                {
                    page.Find(".profile-menu__toggle").Click();
                }

                // Equal compares the button texts in order, which is why nth-child(1) below picks
                // Harbour and nth-child(2) picks Meadow.
                Assert.Equal(["Harbour Wholesale", "Meadow Grocers"], page.FindAll(".profile-menu__tenants button").Select(t => t.TextContent));
            }, Wait);
            page.On(".profile-menu__tenants li:nth-child(1) button", e => e.Click());
            page.WaitForAssertion(() => Assert.Contains("Alpha volume rebate", page.Markup), Wait);

            // Switching on the dashboard loads the other tenant's figures in place of the first's.
            page.On(".profile-menu__toggle", e => e.Click());
            page.On(".profile-menu__tenants li:nth-child(2) button", e => e.Click());
            // The switch shows first in the address, which ends with the tenant identifier, and
            // only then in the figures.
            page.WaitForAssertion(() => Assert.EndsWith("/meadow", platformAdmin.Navigation.Uri), Wait);
            page.WaitForAssertion(() =>
            {
                Assert.Contains("Dune dairy rebate", page.Markup);
                // Checking that the Harbour figure is gone proves the figures were replaced, not
                // added to.
                Assert.DoesNotContain("Alpha volume rebate", page.Markup);
            }, Wait);
        }

        using var reader = new AppHarness("Rita Reader");
        var home = reader.Open("/");
        home.WaitForAssertion(() => Assert.Contains("Hello Rita", home.Markup), Wait);
        // SubMenu waits until Listing is present, so the absence of Generate is checked on a built
        // menu rather than on an empty one.
        Assert.DoesNotContain("Generate", home.SubMenu("Claims", "Listing"));
        Assert.DoesNotContain(home.FindAll(".navigation__links button"), b => b.TextContent == "Config");
        home.WaitForAssertion(() => Assert.Contains("Harbour Wholesale", home.Find(".profile-menu__toggle").TextContent), Wait);
    }

    [Fact]
    public void An_address_naming_no_tenant_of_the_user_lands_on_their_only_tenant()
    {
        using var app = new AppHarness("Tessa Admin");
        var page = app.Open("/meadow");
        // Meadow is not among this user's tenants, so the app rewrites the address to the tenant
        // the user has.
        page.WaitForAssertion(() => Assert.EndsWith("/harbour", app.Navigation.Uri), Wait);
        page.WaitForAssertion(() => Assert.Contains("Harbour Wholesale", page.Find(".profile-menu__toggle").TextContent), Wait);
    }

    [Fact]
    public void Permissions_and_flags_fall_back_when_the_stand_in_refuses()
    {
        using var app = new AppHarness("Tessa Admin");
        var permissions = app.Services.GetRequiredService<IPermissionsService>();
        // The keys come from the harness store, so each mapping names a real tenant.
        var (harbour, meadow) = app.Store.Read(d => (d.Tenants.Single(t => t.TenantIdentifier == "harbour").Key, d.Tenants.Single(t => t.TenantIdentifier == "meadow").Key));
        // Builds a mapping from a key, with every other field false or null.
        TenantSettingMapping Tenant(Guid key) => new(key, false, null, null, false);

        // Not a member of Meadow: the stand-in answers 403, and the nothing-allowed default stays.
        var refused = permissions.GetPermissionsForTenant(Tenant(meadow)).GetAwaiter().GetResult();
        // The first answer is a refusal, so the service's initial value is returned: a plain User
        // with no claims permissions.
        Assert.Equal(UserType.User, refused.UserType);
        Assert.False(refused.HasAnyClaimsPermissions);

        // A later refusal keeps the permissions last fetched.
        Assert.Equal(UserType.TenantAdmin, permissions.GetPermissionsForTenant(Tenant(harbour)).GetAwaiter().GetResult().UserType);
        // The same service instance answers every call, so the TenantAdmin result from Harbour is
        // what the Meadow refusal leaves in place.
        Assert.Equal(UserType.TenantAdmin, permissions.GetPermissionsForTenant(Tenant(meadow)).GetAwaiter().GetResult().UserType);

        // Signed out, no token can be had: every flag reads as off.
        using var anonymous = new AppHarness(null);
        // The signed-in harness reads the flag as on, so the anonymous harness's false comes from
        // having no user, not from the flag's setting.
        Assert.True(app.Services.GetRequiredService<IFeatureFlagService>().IsEnabled(FeatureFlagNames.EnableSettlements).GetAwaiter().GetResult());
        Assert.False(anonymous.Services.GetRequiredService<IFeatureFlagService>().IsEnabled(FeatureFlagNames.EnableSettlements).GetAwaiter().GetResult());
    }
}
