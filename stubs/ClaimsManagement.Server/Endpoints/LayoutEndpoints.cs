// Stands in for the backend's tenant-selection API: the caller's tenants and the tenant identifier → key lookup.
using ClaimsManagement.Server.Endpoints.Shared;
using ClaimsManagement.Server.Store;
using ClaimsManagement.Shared.Features.Layout.TenantSelection;

namespace ClaimsManagement.Server.Endpoints;

public static class LayoutEndpoints
{
    public static RouteGroupBuilder MapLayoutEndpoints(this RouteGroupBuilder api)
    {
        // Called without x-tenant-key: the identifier is the first segment of the browser URL.
        api.MapGet("get-tenant-id/{tenantIdentifier}", (string tenantIdentifier, ApiContext caller, InMemoryStore store) =>
        {
            var tenantKey = store.Read(data => data.FindTenantByIdentifier(tenantIdentifier) is { } tenant
                && data.UserTypeIn(caller.UserKey, tenant.Key) is not null
                    ? tenant.Key
                    : (Guid?)null);
            return tenantKey is { } key ? ApiResults.Ok(key) : ApiResults.Fail<Guid>(StatusCodes.Status404NotFound);
        });

        // The tenants the caller belongs to, with the default currency of each tenant's settings.
        api.MapGet("user-tenants", (ApiContext caller, InMemoryStore store) => ApiResults.Ok(store.Read(data =>
            data.FindUser(caller.UserKey)?.Tenants
                .Select(m => data.FindTenant(m.TenantKey))
                .Where(t => t is not null)
                .Select(t => ToUserTenant(data, t!))
                .OrderBy(t => t.Name)
                .ToArray() ?? [])));

        return api;
    }

    private static GetUserTenantsRequest.UserTenant ToUserTenant(StoreData data, TenantEntity tenant)
    {
        var currency = data.DefaultCurrencyOf(tenant.Key);
        var defaultCurrency = currency is null
            ? null
            : new GetUserTenantsRequest.DefaultCurrency(currency.Id, currency.Code, data.SymbolOf(currency.Code), currency.Description);
        return new GetUserTenantsRequest.UserTenant(
            tenant.Key,
            tenant.Name,
            tenant.ShowSettlementsInsteadOfClaims,
            defaultCurrency!,
            tenant.TenantIdentifier,
            data.SettingsOf(tenant.Key).EnableAutoScheduling);
    }
}
