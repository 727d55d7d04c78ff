// Stands in for the backend's activity-log API: the tenant's stored activity lines, filtered, and the user picker's user search.
using ClaimsManagement.Server.Endpoints.Shared;
using ClaimsManagement.Server.Store;
using ClaimsManagement.Shared.Features.ActivityListing;
using ClaimsManagement.Shared.Features.ActivityListing.UserPicker;
using Enable.EnumDisplayName;

namespace ClaimsManagement.Server.Endpoints;

public static class ActivityListingEndpoints
{
    public static RouteGroupBuilder MapActivityListingEndpoints(this RouteGroupBuilder api)
    {
        // Admin page. Every filter narrows: the search string within the event's name, the
        // claim/settlement name, the user name or the details; events and users (empty = all);
        // the timestamp's (UTC) day from StartDate to EndDate, both inclusive. Newest first, all
        // in one answer (the grid pages and sorts on its own).
        api.MapPost("activity-log", (GetActivityListingRequest request, ApiContext caller, InMemoryStore store) =>
        {
            var events = request.Events ?? [];
            var userIds = request.UserIds ?? [];
            var search = request.SearchString?.Trim();
            return ApiResults.Ok(store.Read(data => data.Activities
                .Where(a => a.TenantKey == caller.Tenant)
                .Where(a => events.Length == 0 || events.Contains(a.Event))
                .Where(a => userIds.Count == 0 || (a.UserKey is { } user && userIds.Contains(user)))
                .Where(a => request.StartDate is not { } start || DateOnly.FromDateTime(a.Timestamp.UtcDateTime) >= start)
                .Where(a => request.EndDate is not { } end || DateOnly.FromDateTime(a.Timestamp.UtcDateTime) <= end)
                .Where(a => string.IsNullOrEmpty(search)
                    || new[] { a.Event.GetDisplayName(), a.Event.ToString(), a.ClaimOrSettlementName, a.UserName, a.JsonPayload }
                        .Any(text => text?.Contains(search, StringComparison.OrdinalIgnoreCase) == true))
                .OrderByDescending(a => a.Timestamp)
                .Select(a => new GetActivityListingRequest.Activity(
                    a.ClaimOrSettlementId,
                    a.ClaimOrSettlementName,
                    a.UserName,
                    a.Event,
                    a.JsonPayload,
                    a.Timestamp,
                    a.UrlData))
                .ToArray()));
        }).RequireTenantAdmin();

        // Users of the tenant (any type) whose name or email matches; blank term = all.
        api.MapGet("users", (string? searchTerm, ApiContext caller, InMemoryStore store)
            => ApiResults.Ok(store.Read(data => data.UsersOfTenant(caller.Tenant)
                .Where(u => WorkflowEndpoints.UserMatches(u, searchTerm))
                .OrderBy(u => u.Name)
                .Select(u => new GetUsersRequest.User(u.Key, u.Name, u.Email))
                .ToArray())))
            .RequireTenant();

        return api;
    }
}
