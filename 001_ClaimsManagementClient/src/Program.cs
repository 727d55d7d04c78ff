/*
 * Starts the Blazor WebAssembly client. The top-level statements create the host, mount App on the
 * #app element and HeadOutlet after the head element, and hand all service setup to
 * AddClaimsManagementClient before Build, since the container cannot change after that. Everything
 * resolved later goes through what that method registers: the HttpClient, MediatR, the validators
 * and the feature services.
 */
using Blazored.Toast;
using ClaimsManagement.Client;
using ClaimsManagement.Client.Features.Layout.Notifications;
using ClaimsManagement.Client.Features.Layout.TenantSelection;
using ClaimsManagement.Client.Features.Permissions;
using ClaimsManagement.Client.HttpHandlers;
using ClaimsManagement.Client.Infrastructure;
using ClaimsManagement.Client.Infrastructure.FeatureFlags;
using ClaimsManagement.Client.Infrastructure.Toast;
using ClaimsManagement.Client.State;
using ClaimsManagement.Shared;
using FluentValidation;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");
builder.RootComponents.Add<HeadOutlet>("head::after");

builder.Services.AddClaimsManagementClient(builder.Configuration, builder.HostEnvironment.BaseAddress);

await builder.Build().RunAsync();

namespace ClaimsManagement.Client
{
    public static class ClientServiceRegistration
    {
        /// <summary>
        /// Everything the client's components, handlers and services ask the container for; every
        /// API handler shares one HttpClient on the site root carrying the tenant, language and
        /// bearer-token handlers.
        /// </summary>
        public static IServiceCollection AddClaimsManagementClient(this IServiceCollection services, IConfiguration configuration, string baseAddress)
        {
            services.AddApiAuthorization();
            services.AddAuthorizationCore();

            // IHttpClientFactory creates its own handler instances for each pipeline it builds, so
            // these delegating handlers are registered as transient.
            services.AddTransient<TenantAccessHandler>();
            services.AddTransient<UserLanguageHandler>();
            // On outgoing requests, handlers run in the order they are added: the tenant handler
            // first, then the language handler, and the token handler last, next to the network.
            services.AddHttpClient("ClaimsManagement.ServerAPI", client => client.BaseAddress = new Uri(baseAddress))
                .AddHttpMessageHandler<TenantAccessHandler>()
                .AddHttpMessageHandler<UserLanguageHandler>()
                .AddHttpMessageHandler<BaseAddressAuthorizationMessageHandler>();
            // Components that inject a plain HttpClient get this named client, so this name must
            // match the one registered above.
            services.AddScoped(sp => sp.GetRequiredService<IHttpClientFactory>().CreateClient("ClaimsManagement.ServerAPI"));

            services.AddMediatR(cfg => cfg.RegisterServicesFromAssembly(typeof(App).Assembly));
            services.AddValidatorsFromAssembly(typeof(Result).Assembly);

            services.AddScoped<IPermissionsService, PermissionsService>();
            services.AddScoped<IFeatureFlagService, FeatureFlagService>();
            services.AddScoped<INotificationService, NotificationService>();
            services.AddScoped<ITenantService, TenantService>();
            services.AddScoped<EnableToastService>();
            services.AddScoped<BreadcrumbsState>();
            // A missing section makes Get return null, so the defaults are used instead; the
            // section is read once at startup.
            services.AddSingleton(configuration.GetSection(HeaderSettings.Key).Get<HeaderSettings>() ?? new HeaderSettings());
            services.AddBlazoredToast();

            return services;
        }
    }
}
