// Stands in for the backend's admin-page authorisation: configuration endpoints answer only a tenant's administrators.
using ClaimsManagement.Server.Store;

namespace ClaimsManagement.Server.Endpoints.Shared;

public static class AdminScope
{
    /// <summary>
    /// Tenant check as RequireTenant(), then 403 unless the caller is a PlatformAdmin or
    /// TenantAdmin of that tenant (the configuration pages send everyone else home).
    /// </summary>
    public static TBuilder RequireTenantAdmin<TBuilder>(this TBuilder builder) where TBuilder : IEndpointConventionBuilder
        => builder
            .RequireTenant()
            .AddEndpointFilter(async (context, next) =>
            {
                var caller = ApiContext.FromHttp(context.HttpContext)!;
                var store = context.HttpContext.RequestServices.GetRequiredService<InMemoryStore>();
                return store.Read(data => data.UserTypeIn(caller.UserKey, caller.Tenant))?.IsAdmin() == true
                    ? await next(context)
                    : Results.StatusCode(StatusCodes.Status403Forbidden);
            });
}
