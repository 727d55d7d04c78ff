/*
 * Builds the root component in code rather than markup, and the rest of the app renders inside it.
 * Outside Development it first adds the Application Insights component. It then wraps the router
 * in a cascading authentication state. Routes found in this assembly render through an
 * authorization-aware view with MainLayout: a loader shows while authorizing, signed-out users are
 * redirected to login, and signed-in users without access see an alert. Unmatched addresses get a
 * not-found title and message inside the same layout.
 */
using ClaimsManagement.Client.Features.Auth;
using ClaimsManagement.Client.Features.Layout;
using ClaimsManagement.Client.Features.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using BlazorApplicationInsights;
using AuthenticationText = ClaimsManagement.Languages.Features.Auth.Authentication;

namespace ClaimsManagement.Client;

[Authorize]
public class App : ComponentBase
{
    [Inject]
    private IWebAssemblyHostEnvironment HostEnvironment { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The telemetry component is added only when the host environment is not Development, so
        // local runs render no Application Insights component.
        if (!HostEnvironment.IsDevelopment())
        {
            builder.OpenComponent<ApplicationInsightsComponent>(0);
            builder.CloseComponent();
        }

        // CascadingAuthenticationState must enclose the router so that AuthorizeRouteView and
        // every page below it receive the current AuthenticationState as a cascading value.
        builder.OpenComponent<CascadingAuthenticationState>(1);
        // The sequence numbers passed to the builder mark fixed positions that Blazor uses to diff
        // renders, so each must stay constant and unique within its fragment.
        builder.AddAttribute(2, "ChildContent", new RenderFragment(BuildRouter));
        builder.CloseComponent();
    }

    private void BuildRouter(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Router>(3);
        // The router scans this assembly for components with a route attribute, such as the
        // authentication page.
        builder.AddComponentParameter(4, "AppAssembly", typeof(App).Assembly);
        builder.AddAttribute(5, "Found", new RenderFragment<RouteData>(BuildFound));
        builder.AddAttribute(16, "NotFound", new RenderFragment(BuildNotFound));
        builder.CloseComponent();
    }

    private RenderFragment BuildFound(RouteData routeData) => builder =>
    {
        builder.OpenComponent<AuthorizeRouteView>(6);
        builder.AddComponentParameter(7, "RouteData", routeData);
        builder.AddComponentParameter(8, "DefaultLayout", typeof(MainLayout));
        builder.AddAttribute(9, "NotAuthorized", new RenderFragment<AuthenticationState>(BuildNotAuthorized));
        builder.AddAttribute(14, "Authorizing", new RenderFragment(BuildAuthorizing));
        builder.CloseComponent();
    };

    private RenderFragment BuildNotAuthorized(AuthenticationState context) => builder =>
    {
        // The `!= true` test treats a missing Identity the same as an unauthenticated one, so both
        // go to login.
        if (context.User.Identity?.IsAuthenticated != true)
        {
            builder.OpenComponent<RedirectToLogin>(10);
            builder.CloseComponent();
            return;
        }

        // This user is signed in but fails the policy, so an alert is shown in place of a login
        // redirect.
        builder.OpenElement(11, "p");
        builder.AddAttribute(12, "role", "alert");
        builder.AddContent(13, AuthenticationText.UnauthorisedMessage);
        builder.CloseElement();
    };

    private void BuildAuthorizing(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Loader>(15);
        builder.CloseComponent();
    }

    private void BuildNotFound(RenderTreeBuilder builder)
    {
        // PageTitle sets the browser document title for the not-found case.
        builder.OpenComponent<PageTitle>(17);
        builder.AddAttribute(18, "ChildContent", new RenderFragment(titleBuilder =>
        {
            titleBuilder.AddContent(19, AuthenticationText.NotFound);
        }));
        builder.CloseComponent();

        builder.OpenComponent<LayoutView>(21);
        builder.AddComponentParameter(22, "Layout", typeof(MainLayout));
        builder.AddAttribute(23, "ChildContent", new RenderFragment(contentBuilder =>
        {
            contentBuilder.OpenElement(24, "p");
            contentBuilder.AddAttribute(25, "role", "alert");
            contentBuilder.AddContent(26, AuthenticationText.NothingAtThisAddress);
            contentBuilder.CloseElement();
        }));
        builder.CloseComponent();
    }
}
