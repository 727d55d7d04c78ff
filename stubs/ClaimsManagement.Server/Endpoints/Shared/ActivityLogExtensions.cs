// Stands in for the backend's activity logging at the endpoint layer: logs a change as the calling user in the caller's tenant.
using ClaimsManagement.Server.Store;
using ClaimsManagement.Shared.Features.Shared;

namespace ClaimsManagement.Server.Endpoints.Shared;

public static class ActivityLogExtensions
{
    /// <summary>
    /// Inside store.Write: data.LogActivity(caller, ActivityLogEvent.ClaimQueried, claim, new { … }).
    /// The tenant is the item's, else the caller's checked tenant.
    /// </summary>
    public static ActivityEntryEntity LogActivity(
        this StoreData data,
        ApiContext caller,
        ActivityLogEvent activityEvent,
        ClaimOrSettlementEntity? item = null,
        object? metadata = null,
        string? urlData = null)
        => data.LogActivity(item?.TenantKey ?? caller.Tenant, caller.UserKey, activityEvent, item, metadata, urlData);
}
