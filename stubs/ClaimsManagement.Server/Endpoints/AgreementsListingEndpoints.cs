// Stands in for the backend's claim and settlement agreements listings: search, categories, the categorize bulk action, schedule and reschedule.
using ClaimsManagement.Server.Endpoints.Shared;
using ClaimsManagement.Server.Store;
using ClaimsManagement.Shared.Features.AgreementsListing.Claims;
using ClaimsManagement.Shared.Features.AgreementsListing.Settlements;
using ClaimsManagement.Shared.Features.AgreementsListing.Shared;
using ClaimsManagement.Shared.Features.Shared;

namespace ClaimsManagement.Server.Endpoints;

public static class AgreementsListingEndpoints
{
    /// <summary>The category filter value the listing pages send for "no category".</summary>
    private const string Uncategorized = "uncategorized";

    public static RouteGroupBuilder MapAgreementsListingEndpoints(this RouteGroupBuilder api)
    {
        api.MapPost("search-claim-agreements", (SearchClaimAgreementsRequest request, ApiContext caller, InMemoryStore store)
            => ApiResults.Ok(store.Read(data => Search(data, caller, AgreementKind.Claim, request.SearchString, request.CurrencyCode,
                request.AgreementType, request.AgreementAutoSchedulerStatus, request.PartnerIds, request.Categories, request.AutoSchedulerFailedReasons))))
            .RequireTenant();

        api.MapPost("search-settlement-agreements", (SearchSettlementAgreementsRequest request, ApiContext caller, InMemoryStore store)
            => ApiResults.Ok(store.Read(data => Search(data, caller, AgreementKind.Settlement, request.SearchString, request.CurrencyCode,
                request.AgreementType, request.AgreementAutoSchedulerStatus, request.PartnerIds, request.Categories, request.AutoSchedulerFailedReasons))))
            .RequireTenant();

        // The tenant's categories (tenant settings), name contains the term.
        api.MapGet("categories", (string? searchTerm, ApiContext caller, InMemoryStore store)
            => ApiResults.Ok(store.Read(data => data.SettingsOf(caller.Tenant).Categories
                .Where(c => SharedEndpoints.NameMatches(c.Name, searchTerm))
                .OrderBy(c => c.Name)
                .Select(c => new GetCategoriesRequest.Category(c.Id, c.Name))
                .ToArray())))
            .RequireTenant();

        // Admins only. Runs at once: the job is stored completed, or errored (nothing changed) when an
        // agreement id is unknown. Items show their agreements' category, so the claims and settlements
        // using them follow it (UpdatingCategoryUpdatesClaims); there is no category stored on them.
        api.MapPost("generate-bulk-action-request", (GenerateCategorizeBulkActionRequest request, ApiContext caller, InMemoryStore store)
            => store.Write(data =>
            {
                if (!IsAdmin(data, caller))
                {
                    return ApiResults.Fail<Guid>(StatusCodes.Status403Forbidden);
                }

                var category = data.SettingsOf(caller.Tenant).Categories
                    .FirstOrDefault(c => string.Equals(c.Name, request.Category?.Trim(), StringComparison.OrdinalIgnoreCase));
                if (category is null || request.AgreementIds is not { Count: > 0 })
                {
                    return ApiResults.Fail<Guid>(StatusCodes.Status400BadRequest);
                }

                var agreements = request.AgreementIds.Distinct().Select(id => data.FindAgreement(caller.Tenant, id)).ToList();
                var job = new BulkActionEntity
                {
                    Id = Guid.NewGuid(),
                    TenantKey = caller.Tenant,
                    Category = category.Name,
                    AgreementIds = request.AgreementIds,
                    RequestedAt = DateTimeOffset.UtcNow,
                    RequestedBy = caller.UserKey,
                    HasErrored = agreements.Any(a => a is null),
                };
                if (!job.HasErrored)
                {
                    agreements.ForEach(a => a!.Category = category.Name);
                    job.Completed = true;
                }

                data.BulkActions.Add(job);
                return ApiResults.Ok(job.Id);
            }))
            .RequireTenant();

        api.MapPost("check-bulk-action-request", (CheckBulkActionStatusRequest request, ApiContext caller, InMemoryStore store)
            => store.Read(data => data.BulkActions.FirstOrDefault(b => b.Id == request.BulkActionRequestId && b.TenantKey == caller.Tenant) is { } job
                ? ApiResults.Ok(new CheckBulkActionStatusRequest.BulkActionStatusResult(job.HasErrored, job.Completed))
                : ApiResults.Fail<CheckBulkActionStatusRequest.BulkActionStatusResult>(StatusCodes.Status404NotFound)))
            .RequireTenant();

        api.MapPatch("schedule-agreements", (ScheduleAgreementsRequest request, ApiContext caller, InMemoryStore store)
            => Schedule(store, caller, request.AgreementIds, rescheduleRequestedAt: null))
            .RequireTenant();

        api.MapPatch("reschedule-agreements", (RescheduleAgreementsRequest request, ApiContext caller, InMemoryStore store)
            => Schedule(store, caller, request.AgreementIds, request.RescheduleRequestedAt ?? DateTimeOffset.UtcNow))
            .RequireTenant();

        return api;
    }

    /// <summary>
    /// The caller's visible agreements of one kind matching every filter: search string in the name,
    /// id, external id or internal id; currency; type; scheduler status; partner in the list;
    /// category in the list ("uncategorized" = none); with failed reasons given (the scheduling
    /// errors mode), only Errored agreements, with one of the reasons when the list is not empty.
    /// </summary>
    private static Agreement[] Search(StoreData data, ApiContext caller, AgreementKind kind, string? searchString, string? currencyCode,
        AgreementType? type, AgreementAutoSchedulerStatus? status, List<Guid>? partnerIds, List<string>? categories, List<AutoSchedulerFailedReason>? failedReasons)
    {
        var term = searchString?.Trim();
        return data.Agreements
            .Where(a => a.TenantKey == caller.Tenant && a.Kind == kind && data.AccessToAgreement(caller.UserKey, a) is not null)
            .Where(a => string.IsNullOrEmpty(term)
                || new[] { a.Name, a.Id, a.ExternalId, a.InternalId.ToString() }.Any(text => text.Contains(term, StringComparison.OrdinalIgnoreCase)))
            .Where(a => string.IsNullOrEmpty(currencyCode) || string.Equals(a.CurrencyCode, currencyCode, StringComparison.OrdinalIgnoreCase))
            .Where(a => type is null || a.Type == type)
            .Where(a => status is null || a.AutoSchedulerStatus == status)
            .Where(a => partnerIds is not { Count: > 0 } || partnerIds.Contains(a.TradingPartnerId))
            .Where(a => categories is not { Count: > 0 } || categories.Any(c => string.IsNullOrEmpty(a.Category)
                ? string.Equals(c, Uncategorized, StringComparison.OrdinalIgnoreCase)
                : string.Equals(c, a.Category, StringComparison.OrdinalIgnoreCase)))
            .Where(a => failedReasons is null || (a.AutoSchedulerStatus == AgreementAutoSchedulerStatus.Errored
                && (failedReasons.Count == 0 || (a.FailedReason is { } reason && failedReasons.Contains(reason)))))
            .OrderBy(a => a.Name)
            .Select(a => new Agreement(a.Id, a.Name, a.InternalId, a.Type, a.CurrencyCode, new TradingPartner(a.TradingPartnerId, data.PartnerName(a.TradingPartnerId)),
                a.StartDate, a.EndDate, a.AutoSchedulerStatus, a.Category ?? "", a.FailedReason, a.IsActive, a.ExternalId))
            .ToArray();
    }

    /// <summary>
    /// Admins only (403), tenant with auto scheduling (409), known agreements (404): each becomes
    /// Scheduled with no failed reason; one "scheduled for agreement(s)" activity line per kind
    /// (claims are generated later by the scheduler, so claimsCreated is 0).
    /// </summary>
    private static IResult Schedule(InMemoryStore store, ApiContext caller, IEnumerable<string>? agreementIds, DateTimeOffset? rescheduleRequestedAt)
        => store.Write(data =>
        {
            if (!IsAdmin(data, caller))
            {
                return ApiResults.Status(StatusCodes.Status403Forbidden);
            }

            if (!data.SettingsOf(caller.Tenant).EnableAutoScheduling)
            {
                return ApiResults.Status(StatusCodes.Status409Conflict);
            }

            var agreements = (agreementIds ?? []).Distinct().Select(id => data.FindAgreement(caller.Tenant, id)).ToList();
            if (agreements.Count == 0)
            {
                return ApiResults.Status(StatusCodes.Status400BadRequest);
            }

            if (agreements.Any(a => a is null))
            {
                return ApiResults.Status(StatusCodes.Status404NotFound);
            }

            foreach (var agreement in agreements)
            {
                agreement!.AutoSchedulerStatus = AgreementAutoSchedulerStatus.Scheduled;
                agreement.FailedReason = null;
            }

            foreach (var group in agreements.GroupBy(a => a!.Kind))
            {
                var single = group.Count() == 1;
                var activityEvent = group.Key == AgreementKind.Claim
                    ? single ? ActivityLogEvent.ClaimsScheduledForAgreement : ActivityLogEvent.ClaimsScheduledForAgreements
                    : single ? ActivityLogEvent.SettlementsScheduledForAgreement : ActivityLogEvent.SettlementsScheduledForAgreements;
                data.LogActivity(caller, activityEvent, metadata: new
                {
                    claimsCreated = 0,
                    count = group.Count(),
                    partnerId = single ? group.First()!.TradingPartnerId : (Guid?)null,
                    nameTemplate = single ? group.First()!.Name : null,
                    agreementIds = group.Select(a => a!.Id).ToArray(),
                    rescheduleRequestedAt,
                });
            }

            return ApiResults.Done();
        });

    private static bool IsAdmin(StoreData data, ApiContext caller)
        => data.UserTypeIn(caller.UserKey, caller.Tenant) is { } userType && userType.IsAdmin();
}
