// Stands in for the backend's home dashboards and global search, computed from the stored claims, settlements, agreements and activity.
using ClaimsManagement.Server.Endpoints.Shared;
using ClaimsManagement.Server.Store;
using ClaimsManagement.Shared.Extensions;
using ClaimsManagement.Shared.Features.Home.Shared;
using ClaimsManagement.Shared.Features.Home.Shared.Search;
using ClaimsManagement.Shared.Features.Permissions;
using ClaimsManagement.Shared.Features.Shared;
using ClaimsManagement.Shared.Infrastructure.FeatureFlags;

namespace ClaimsManagement.Server.Endpoints;

public static class HomeEndpoints
{
    private const int CarouselSize = 5;
    private const int ActivityCount = 10;
    private const int SearchResultCount = 20;

    public static RouteGroupBuilder MapHomeEndpoints(this RouteGroupBuilder api)
    {
        api.MapGet("claims-home", (ApiContext caller, InMemoryStore store)
            => ApiResults.Ok(store.Read(data => BuildHomeData(data, caller, isSettlements: false))))
            .RequireTenant();

        api.MapGet("settlements-home", (ApiContext caller, InMemoryStore store)
            => ApiResults.Ok(store.Read(data => BuildHomeData(data, caller, isSettlements: true))))
            .RequireTenant();

        // Name search over the claims (and, with settlements switched on, the settlements) the caller may see.
        api.MapGet("search", (string? searchTerm, ApiContext caller, InMemoryStore store, IConfiguration configuration) =>
        {
            var includeSettlements = FeatureFlags.IsOn(configuration, FeatureFlagNames.EnableSettlements);
            return ApiResults.Ok(store.Read(data =>
            {
                if (string.IsNullOrWhiteSpace(searchTerm))
                {
                    return Array.Empty<SearchRequest.ClaimOrSettlement>();
                }

                var items = data.VisibleItems(caller.UserKey, caller.Tenant, isSettlement: false);
                if (includeSettlements)
                {
                    items = items.Concat(data.VisibleItems(caller.UserKey, caller.Tenant, isSettlement: true));
                }

                return items
                    .Where(i => i.Name.Contains(searchTerm.Trim(), StringComparison.OrdinalIgnoreCase))
                    .OrderBy(i => i.Name)
                    .Take(SearchResultCount)
                    .Select(i => new SearchRequest.ClaimOrSettlement(i.Id, i.Name, i.IsSettlement))
                    .ToArray();
            }));
        }).RequireTenant();

        return api;
    }

    /// <summary>
    /// Tiles and carousels cover the caller's visible items in the tenant's default currency
    /// (the tiles link to the listing filtered by that currency); the failed-to-schedule tile
    /// counts Errored agreements of the part; the feed is the latest visible activity.
    /// </summary>
    private static HomeData BuildHomeData(StoreData data, ApiContext caller, bool isSettlements)
    {
        var tenantKey = caller.Tenant;
        var defaultCurrency = data.DefaultCurrencyOf(tenantKey)?.Code;
        var items = data.VisibleItems(caller.UserKey, tenantKey, isSettlements)
            .Where(i => defaultCurrency is null || string.Equals(i.CurrencyCode, defaultCurrency, StringComparison.OrdinalIgnoreCase))
            .ToList();
        var outstanding = items.Where(i => ClaimStatusGroups.Outstanding.Contains(i.Status)).ToList();
        var queried = items.Where(i => i.Status == ClaimStatus.Queried).ToList();

        var headline = new HeadlineTilesClaimAndSettlementsData(
            outstanding.Count,
            outstanding.Sum(i => i.Value ?? 0m),
            queried.Count,
            queried.Sum(i => i.Value ?? 0m));

        var carousel = new CarouselData(
            outstanding.Where(i => i.Value.HasValue).OrderByDescending(i => i.Value).Take(CarouselSize).Select(i => ToCarouselClaim(data, i)).ToArray(),
            outstanding.OrderBy(i => i.GenerationDate).Take(CarouselSize).Select(i => ToCarouselClaim(data, i)).ToArray());

        var kind = isSettlements ? AgreementKind.Settlement : AgreementKind.Claim;
        var failedToSchedule = data.Agreements.Count(a => a.TenantKey == tenantKey
            && a.Kind == kind
            && a.AutoSchedulerStatus == ClaimsManagement.Shared.Features.AgreementsListing.Shared.AgreementAutoSchedulerStatus.Errored
            && data.AccessToAgreement(caller.UserKey, a) is not null);

        return new HomeData(
            RecentActivity(data, caller, isSettlements),
            carousel,
            headline,
            new HeadlineTilesAgreementData(failedToSchedule));
    }

    private static Claim ToCarouselClaim(StoreData data, ClaimOrSettlementEntity item)
        => new(
            item.Id,
            item.Value,
            item.GenerationDate,
            item.Name,
            data.PartnerName(item.TradingPartnerId),
            item.Agreements
                .Select(line => data.FindAgreement(item.TenantKey, line.AgreementId))
                .Where(a => a is not null)
                .GroupBy(a => a!.Type)
                .OrderBy(g => g.Key)
                .Select(g => new AgreementTypeTotal(g.Key, g.Count()))
                .ToArray());

    /// <summary>
    /// Latest activity of the tenant whose event is shown to this kind of user in this part
    /// (Visibility attribute) and, when it names a claim/settlement, about one the caller may see.
    /// </summary>
    private static HomeActivityData[] RecentActivity(StoreData data, ApiContext caller, bool isSettlements)
    {
        var userType = data.UserTypeIn(caller.UserKey, caller.Tenant) ?? UserType.User;
        var visibleEvents = EnumExtensions
            .GetVisibleEnumValues<ActivityLogEvent>(userType, isSettlements ? PermissionMode.Settlements : PermissionMode.Claims)
            .ToHashSet();

        return data.Activities
            .Where(e => e.TenantKey == caller.Tenant && visibleEvents.Contains(e.Event))
            .Where(e => e.ClaimOrSettlementId is not { } itemId
                || (data.FindItem(caller.Tenant, itemId) is { } item && data.AccessToItem(caller.UserKey, item) is not null))
            .OrderByDescending(e => e.Timestamp)
            .Take(ActivityCount)
            .Select(e => new HomeActivityData(
                e.Timestamp,
                e.Event,
                e.ClaimOrSettlementName ?? "",
                e.UserName ?? "System",
                e.ClaimOrSettlementId,
                e.Id,
                e.JsonPayload))
            .ToArray();
    }
}
