// Stands in for the backend's start-up: services (store, sign-in, bearer auth, SignalR) and the pipeline that also hosts the client.
using ClaimsManagement.Server.Endpoints;
using ClaimsManagement.Server.Hubs;
using ClaimsManagement.Server.SignIn;
using ClaimsManagement.Server.Store;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.SignalR;
using Microsoft.IdentityModel.Tokens;

namespace ClaimsManagement.Server;

public static class ServerApp
{
    /// <summary>
    /// Builds the app. configure runs before Build (tests: builder.WebHost.UseTestServer(), or
    /// builder.Configuration["Store:SeedFile"] = another seed).
    /// </summary>
    public static WebApplication Build(string[] args, Action<WebApplicationBuilder>? configure = null)
    {
        // Content root = the build output, where appsettings.json and seed.json are copied, so the
        // stand-in reads its own settings and seed also when a test hosts it in-process.
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args,
            ApplicationName = typeof(ServerApp).Assembly.GetName().Name,
            ContentRootPath = AppContext.BaseDirectory,
        });
        // Serve the referenced client's wwwroot and framework files in every environment.
        builder.WebHost.UseStaticWebAssets();
        configure?.Invoke(builder);

        builder.Services.AddSingleton(services =>
        {
            var configuration = services.GetRequiredService<IConfiguration>();
            var seedFile = configuration["Store:SeedFile"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json");
            var store = InMemoryStore.FromSeedFile(seedFile);
            store.Write(data =>
            {
                data.NotificationClientId = configuration["Notifications:ClientId"] ?? "";
                data.NotificationClientName = configuration["Notifications:ClientName"] ?? "";
            });
            return store;
        });

        builder.Services.Configure<SignInSettings>(builder.Configuration.GetSection(SignInSettings.Section));
        builder.Services.AddSingleton<SigningKeys>();
        builder.Services.AddSingleton<TokenIssuer>();
        builder.Services.AddHttpContextAccessor();

        builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer();
        builder.Services.AddOptions<JwtBearerOptions>(JwtBearerDefaults.AuthenticationScheme)
            .Configure<SigningKeys, IHttpContextAccessor, Microsoft.Extensions.Options.IOptions<SignInSettings>>((options, keys, accessor, settings) =>
            {
                options.MapInboundClaims = false;
                options.SaveToken = true;
                options.TokenValidationParameters = new TokenValidationParameters
                {
                    IssuerSigningKey = keys.Key,
                    ValidAudience = settings.Value.ApiScope,
                    // Tokens are issued by this host: the issuer is the origin the request came to.
                    IssuerValidator = (issuer, _, _) => accessor.HttpContext is { } http && issuer == SignInSettings.Origin(http.Request)
                        ? issuer
                        : throw new SecurityTokenInvalidIssuerException($"Issuer {issuer} is not this host."),
                    NameClaimType = "name",
                };
                options.Events = new JwtBearerEvents
                {
                    // WebSocket/SSE connections to the hub carry the token in the query.
                    OnMessageReceived = context =>
                    {
                        if (context.HttpContext.Request.Path.StartsWithSegments(NotificationsHub.Path)
                            && context.Request.Query["access_token"].ToString() is { Length: > 0 } token)
                        {
                            context.Token = token;
                        }

                        return Task.CompletedTask;
                    },
                };
            });
        builder.Services.AddAuthorization();

        builder.Services.AddSignalR();
        builder.Services.AddSingleton<IUserIdProvider, UserKeyIdProvider>();
        builder.Services.AddHostedService<NotificationPusher>();

        var app = builder.Build();

        app.UseBlazorFrameworkFiles();
        app.UseStaticFiles();
        app.UseAuthentication();
        app.UseAuthorization();

        app.MapSignInEndpoints();
        app.MapApi();
        app.MapHub<NotificationsHub>(NotificationsHub.Path);
        app.MapFallbackToFile("index.html");

        return app;
    }
}
