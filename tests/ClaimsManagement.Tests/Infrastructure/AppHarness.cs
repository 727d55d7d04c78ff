/*
 * Builds one test run of client and server together. It starts the server app on an in-memory test
 * host, registers the client's services in a bunit context, and points the client's named
 * HttpClient at that host, so page calls reach the real server code without a network. A named
 * user gets a token issued by the server and a matching authorization state. A null user gets a
 * token provider that demands sign-in instead. Store exposes the server's in-memory data for
 * arranging and checking, and disposing the harness stops the server.
 */
using System.Security.Claims;
using Bunit;
using ClaimsManagement.Client;
using ClaimsManagement.Server;
using ClaimsManagement.Server.SignIn;
using ClaimsManagement.Server.Store;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;

namespace ClaimsManagement.Tests.Infrastructure;

/// <summary>
/// The client as Program.cs joins it (App, its registrations and handlers), rendered by bunit, with
/// its HttpClient on the backend stand-in run in-process; one fresh store per harness.
/// </summary>
public sealed class AppHarness : BunitContext
{
    public const string Harbour = "harbour";

    private readonly WebApplication _server;

    /// <summary>
    /// serverSettings are applied after the fixed flag value, so a test can override that flag as
    /// well.
    /// </summary>
    public AppHarness(string? userName, params (string Key, string Value)[] serverSettings)
    {
        // A wait given no time of its own allows for a busy machine, as the ones given a time do.
        DefaultWaitTimeout = Client.PageActions.Wait;
        _server = ServerApp.Build([], builder =>
        {
            builder.WebHost.UseTestServer();
            // Forces one server feature flag off for every harness, unless the test's own settings
            // set it again.
            builder.Configuration["FeatureFlags:ice-4015_enablenotificationsinclaims"] = "false";
            foreach (var (key, value) in serverSettings)
            {
                builder.Configuration[key] = value;
            }
        });
        // The server must be running before its test handler and services are used below.
        _server.StartAsync().GetAwaiter().GetResult();

        var clientConfiguration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Authentication:ClientId"] = "ClaimsManagement.Client",
            ["SignalR:HubUrl"] = "http://localhost/hubs/notifications",
        }).Build();
        Services.AddSingleton<IConfiguration>(clientConfiguration);
        Services.AddSingleton<IWebAssemblyHostEnvironment>(new TestHostEnvironment());
        Services.AddClaimsManagementClient(clientConfiguration, "http://localhost/");
        // Configuring the named client after the client's own registration makes the test server's
        // handler its primary handler, so requests stay in-process.
        Services.AddHttpClient("ClaimsManagement.ServerAPI").ConfigurePrimaryHttpMessageHandler(() => _server.GetTestServer().CreateHandler());
        // Loose mode answers JS calls that no test has set up with default values, instead of
        // failing the render.
        JSInterop.Mode = JSRuntimeMode.Loose;

        // bunit's authorization starts out unauthenticated and is set authorized only for a named
        // user.
        var authorization = AddAuthorization();
        if (userName is null)
        {
            // The framework's sign-in view talks to the browser's OpenID client; the test stops at
            // the redirect to it.
            ComponentFactories.AddStub<RemoteAuthenticatorView>();
            Services.AddSingleton<IAccessTokenProvider>(new FixedAccessTokenProvider(null));
        }
        else
        {
            // Single throws unless exactly one seeded user has this name.
            var user = Store.Read(data => data.Users.Single(u => u.Name == userName));
            UserKey = user.Key;
            // The token comes from the server's own issuer, so the server accepts it just as it
            // would one from a real sign-in.
            var token = _server.Services.GetRequiredService<TokenIssuer>().AccessToken("http://localhost", user, "openid profile ClaimsManagement.ServerAPI");
            Services.AddSingleton<IAccessTokenProvider>(new FixedAccessTokenProvider(token));
            authorization.SetAuthorized(user.Name);
            // These claims describe the same user as the token, so client code that reads the user
            // key, email or name sees that user.
            authorization.SetClaims(new Claim("user_key", user.Key.ToString()), new Claim("email", user.Email), new Claim("name", user.Name));
        }
    }

    public Guid UserKey { get; }

    public InMemoryStore Store => _server.Services.GetRequiredService<InMemoryStore>();

    public NavigationManager Navigation => Services.GetRequiredService<NavigationManager>();

    /// <summary>Renders the whole app at a URL, as a browser would open it.</summary>
    public IRenderedComponent<App> Open(string relativeUrl)
    {
        // The address is set before rendering, so the router sees the target on its first render.
        Navigation.NavigateTo(relativeUrl);
        return Render<App>();
    }

    protected override void Dispose(bool disposing)
    {
        // The bunit context is disposed before the server it calls.
        base.Dispose(disposing);
        if (disposing)
        {
            _server.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }
    }

    private sealed class FixedAccessTokenProvider(string? token) : IAccessTokenProvider
    {
        /// <summary>
        /// Worked out again on each request, so a token always expires an hour after the request;
        /// without a token, the result asks for a redirect to the login route.
        /// </summary>
        private AccessTokenResult Result => token is null
            ? new(AccessTokenResultStatus.RequiresRedirect, new AccessToken(), "authentication/login", null)
            : new(AccessTokenResultStatus.Success, new AccessToken { Value = token, Expires = DateTimeOffset.Now.AddHours(1) }, null, null);

        public ValueTask<AccessTokenResult> RequestAccessToken() => ValueTask.FromResult(Result);

        public ValueTask<AccessTokenResult> RequestAccessToken(AccessTokenRequestOptions options) => ValueTask.FromResult(Result);
    }

    private sealed class TestHostEnvironment : IWebAssemblyHostEnvironment
    {
        public string Environment => "Development";

        public string BaseAddress => "http://localhost/";
    }
}
