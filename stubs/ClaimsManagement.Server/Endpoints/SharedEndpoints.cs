// Stands in for the backend's cross-cutting API: feature flags, the caller's access token, currencies and trading-partner pickers.
using ClaimsManagement.Server.Endpoints.Shared;
using ClaimsManagement.Server.Store;
using ClaimsManagement.Shared.Features.Shared;
using ClaimsManagement.Shared.Features.Shared.PartnerPicker;
using Microsoft.AspNetCore.Authentication;

namespace ClaimsManagement.Server.Endpoints;

public static class SharedEndpoints
{
    public static RouteGroupBuilder MapSharedEndpoints(this RouteGroupBuilder api)
    {
        // Bare bool, not a Result: FeatureFlagService reads bool?.
        api.MapGet("feature-flags", (string? feature, IConfiguration configuration)
            => ApiResults.Bare(!string.IsNullOrEmpty(feature) && FeatureFlags.IsOn(configuration, feature)));

        // The bearer token this call came with (the hub and file downloads use it).
        api.MapGet("user-access-token", async (HttpContext http) =>
        {
            var token = await http.GetTokenAsync("access_token");
            return string.IsNullOrEmpty(token) ? ApiResults.Fail<string>(StatusCodes.Status401Unauthorized) : ApiResults.Ok(token);
        });

        // The tenant's currencies (code + catalogue symbol), default first.
        api.MapGet("currencies", (ApiContext caller, InMemoryStore store) => ApiResults.Ok(store.Read(data =>
            data.SettingsOf(caller.Tenant).Currencies
                .OrderByDescending(c => c.Default)
                .Select(c => new GetCurrenciesRequest.Currency(c.Code, data.SymbolOf(c.Code)))
                .ToArray())))
            .RequireTenant();

        // Partners the caller may see in the claims (or settlements) part, optionally only those it may change.
        api.MapGet("trading-partners", (string? searchTerm, bool? getClaimsPartners, bool? getPartnersWithWriteAccess, ApiContext caller, InMemoryStore store)
            => ApiResults.Ok(store.Read(data => data
                .VisiblePartners(caller.UserKey, caller.Tenant, isSettlements: getClaimsPartners == false, writeOnly: getPartnersWithWriteAccess == true)
                .Where(p => NameMatches(p.Name, searchTerm))
                .OrderBy(p => p.Name)
                .Select(p => new TradingPartner(p.Id, p.Name))
                .ToArray())))
            .RequireTenant();

        // Admin pages: every partner of the tenant.
        api.MapGet("trading-partners-for-admin", (string? searchTerm, ApiContext caller, InMemoryStore store)
            => ApiResults.Ok(store.Read(data => data.TradingPartners
                .Where(p => p.TenantKey == caller.Tenant && NameMatches(p.Name, searchTerm))
                .OrderBy(p => p.Name)
                .Select(p => new TradingPartner(p.Id, p.Name))
                .ToArray())))
            .RequireTenant();

        return api;
    }

    /// <summary>Case-insensitive "contains"; a blank term matches everything.</summary>
    public static bool NameMatches(string name, string? searchTerm)
        => string.IsNullOrWhiteSpace(searchTerm) || name.Contains(searchTerm.Trim(), StringComparison.OrdinalIgnoreCase);
}
