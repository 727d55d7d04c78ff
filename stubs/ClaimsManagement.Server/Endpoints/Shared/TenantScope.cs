// Stands in for the backend's tenant scoping: endpoints marked RequireTenant() only answer for a tenant the caller belongs to.
using ClaimsManagement.Server.Store;

namespace ClaimsManagement.Server.Endpoints.Shared;

public static class TenantScope
{
    /// <summary>
    /// 400 when x-tenant-key is missing or not a Guid, 403 when the caller is not a member of that
    /// tenant; otherwise the handler runs and may use ApiContext.Tenant.
    /// </summary>
    public static TBuilder RequireTenant<TBuilder>(this TBuilder builder) where TBuilder : IEndpointConventionBuilder
        => builder.AddEndpointFilter(async (context, next) =>
        {
            var caller = ApiContext.FromHttp(context.HttpContext);
            if (caller?.TenantKey is not { } tenantKey)
            {
                return Results.BadRequest();
            }

            var store = context.HttpContext.RequestServices.GetRequiredService<InMemoryStore>();
            if (store.Read(data => data.UserTypeIn(caller.UserKey, tenantKey)) is null)
            {
                return Results.StatusCode(StatusCodes.Status403Forbidden);
            }

            return await next(context);
        });
}
