// Stands in for the backend's claims and settlements listings: advanced search, the six bulk actions and the listing ERP export.
using System.Globalization;
using System.Text;
using ClaimsManagement.Server.Endpoints.Shared;
using ClaimsManagement.Server.Store;
using ClaimsManagement.Shared.Features.Listing;
using ClaimsManagement.Shared.Features.Listing.Claims;
using ClaimsManagement.Shared.Features.Listing.Settlements;
using ClaimsManagement.Shared.Features.Permissions;
using ClaimsManagement.Shared.Features.Shared;

namespace ClaimsManagement.Server.Endpoints;

public static class ListingEndpoints
{
    /// <summary>Statuses an item may be marked as posted from.</summary>
    private static readonly ClaimStatus[] PostableStatuses = [ClaimStatus.ReadyToPost];

    /// <summary>Statuses an item may be marked as settled from (approved and, where required, posted).</summary>
    private static readonly ClaimStatus[] SettleableStatuses = [ClaimStatus.Closed, ClaimStatus.Posted, ClaimStatus.ReadyToAllocate];

    public static RouteGroupBuilder MapListingEndpoints(this RouteGroupBuilder api)
    {
        api.MapPost("advanced-search", (SearchClaimsRequest request, ApiContext caller, InMemoryStore store) =>
            new SearchClaimsRequestValidator().Validate(request).IsValid
                ? ApiResults.Ok(store.Read(data => Matching(data, caller, false, request.SearchString, request.PartnerIds,
                        request.StartDate, request.EndDate, request.Statuses, request.CurrencyCode, request.PaymentId)
                    .Select(i => new SearchClaimsRequest.Claim(i.Id, i.Name, i.Status, data.PartnerName(i.TradingPartnerId), i.StartDate, i.EndDate,
                        i.Value ?? 0m, i.GenerationDate, AgreementsOf(data, i).Select(a => new SearchClaimsRequest.ClaimAgreement(a.Name, a.Type)).ToArray(),
                        i.CurrencyCode, i.IsSettlement))
                    .ToArray()))
                : ApiResults.Fail<SearchClaimsRequest.Claim[]>(StatusCodes.Status400BadRequest))
            .RequireTenant();

        api.MapPost("settlements-advanced-search", (SearchSettlementsRequest request, ApiContext caller, InMemoryStore store) =>
            new SearchSettlementsRequestValidator().Validate(request).IsValid
                ? ApiResults.Ok(store.Read(data => Matching(data, caller, true, request.SearchString, request.PartnerIds,
                        request.StartDate, request.EndDate, request.Statuses, request.CurrencyCode, request.PaymentId)
                    .Select(i => new SearchSettlementsRequest.Claim(i.Id, i.Name, i.Status, data.PartnerName(i.TradingPartnerId), i.StartDate, i.EndDate,
                        i.Value ?? 0m, i.GenerationDate, AgreementsOf(data, i).Select(a => new SearchSettlementsRequest.ClaimAgreement(a.Name, a.Type)).ToArray(),
                        i.CurrencyCode, i.IsSettlement))
                    .ToArray()))
                : ApiResults.Fail<SearchSettlementsRequest.Claim[]>(StatusCodes.Status400BadRequest))
            .RequireTenant();

        api.MapPatch("bulk-delete-claims", (BulkDeleteClaimsRequest request, ApiContext caller, InMemoryStore store)
            => Delete(store, caller, request.ClaimIds, isSettlement: false)).RequireTenant();
        api.MapPatch("bulk-mark-claims-as-posted", (BulkMarkClaimsAsPostedRequest request, ApiContext caller, InMemoryStore store)
            => ChangeStatus(store, caller, request.ClaimIds, false, PostableStatuses, ClaimStatus.Posted, ActivityLogEvent.ClaimPosted)).RequireTenant();
        api.MapPatch("bulk-mark-claims-as-settled", (BulkMarkClaimsAsSettledRequest request, ApiContext caller, InMemoryStore store)
            => ChangeStatus(store, caller, request.ClaimIds, false, SettleableStatuses, ClaimStatus.Settled, ActivityLogEvent.ClaimSettled)).RequireTenant();
        api.MapPatch("bulk-delete-settlements", (BulkDeleteSettlementsRequest request, ApiContext caller, InMemoryStore store)
            => Delete(store, caller, request.ClaimIds, isSettlement: true)).RequireTenant();
        api.MapPatch("bulk-mark-settlements-as-posted", (BulkMarkSettlementsAsPostedRequest request, ApiContext caller, InMemoryStore store)
            => ChangeStatus(store, caller, request.ClaimIds, true, PostableStatuses, ClaimStatus.Posted, ActivityLogEvent.SettlementPosted)).RequireTenant();
        api.MapPatch("bulk-mark-settlements-as-settled", (BulkMarkSettlementsAsSettledRequest request, ApiContext caller, InMemoryStore store)
            => ChangeStatus(store, caller, request.ClaimIds, true, SettleableStatuses, ClaimStatus.Settled, ActivityLogEvent.SettlementSettled)).RequireTenant();

        // The file is generated at once from the rows the caller sees now; the first status poll finds it ready.
        api.MapPost("generate-erp-download-request-from-listing", (GenerateErpDownloadRequestFromListingRequest request, ApiContext caller, InMemoryStore store) =>
        {
            if (request.StartDate is { } start && request.EndDate is { } end && end < start)
            {
                return ApiResults.Fail<Guid>(StatusCodes.Status400BadRequest);
            }

            return store.Write(data =>
            {
                var items = Matching(data, caller, request.IsSettlements, request.SearchString, request.PartnerIds,
                    request.StartDate, request.EndDate, request.Statuses, request.CurrencyCode, paymentId: null).ToList();
                var download = new DownloadRequestEntity
                {
                    Id = Guid.NewGuid(),
                    TenantKey = caller.Tenant,
                    Type = DownloadType.ListingErpDownload,
                    IsSettlements = request.IsSettlements,
                    ItemIds = items.Select(i => i.Id).ToList(),
                    RequestedAt = DateTimeOffset.UtcNow,
                    RequestedBy = caller.UserKey,
                };
                download.FileName = $"{(request.IsSettlements ? "settlements" : "claims")}-erp-{download.Id:N}.csv";
                download.Content = Encoding.UTF8.GetBytes(ErpCsv(data, items));
                data.DownloadRequests.Add(download);
                return ApiResults.Ok(download.Id);
            });
        }).RequireTenant();

        api.MapPost("check-listing-download-status-request", (CheckDownloadStatusRequest request, ApiContext caller, InMemoryStore store)
            => store.Read(data => FindDownload(data, caller, d => d.Id == request.DownloadRequestId) is { } download
                ? ApiResults.Ok(new CheckDownloadStatusRequest.DownloadStatusResult(download.HasErrored, download.FileName))
                : ApiResults.Fail<CheckDownloadStatusRequest.DownloadStatusResult>(StatusCodes.Status404NotFound)))
            .RequireTenant();

        // DownloadGeneratedErpFileRequest's route: the file of a listing export, for the user who asked for it.
        api.MapGet("download-generated-erp-file/{fileName}", (string fileName, ApiContext caller, InMemoryStore store)
            => store.Read(data => FindDownload(data, caller, d => d.FileName == fileName) is { Content: { } content } download
                ? Results.File(content, "text/csv", download.FileName)
                : Results.NotFound()))
            .RequireTenant();

        return api;
    }

    /// <summary>
    /// The caller's visible live claims (or settlements) matching every filter: search string in the
    /// item's name or one of its agreements' names, partner in the list, period overlapping
    /// start–end, status in the list, currency, allocated to the payment. Empty filters match all.
    /// </summary>
    private static IEnumerable<ClaimOrSettlementEntity> Matching(StoreData data, ApiContext caller, bool isSettlement, string? searchString,
        ICollection<Guid>? partnerIds, DateOnly? startDate, DateOnly? endDate, ICollection<ClaimStatus>? statuses, string? currencyCode, Guid? paymentId)
    {
        var term = searchString?.Trim();
        HashSet<Guid>? allocated = null;
        if (paymentId is { } id)
        {
            var payment = data.FindPayment(caller.Tenant, id);
            allocated = payment is not null && payment.IsSettlement == isSettlement
                ? payment.Allocations.Select(a => a.ClaimOrSettlementId).ToHashSet()
                : [];
        }

        return data.VisibleItems(caller.UserKey, caller.Tenant, isSettlement)
            .Where(i => string.IsNullOrEmpty(term)
                || i.Name.Contains(term, StringComparison.OrdinalIgnoreCase)
                || AgreementsOf(data, i).Any(a => a.Name.Contains(term, StringComparison.OrdinalIgnoreCase)))
            .Where(i => partnerIds is null || partnerIds.Count == 0 || partnerIds.Contains(i.TradingPartnerId))
            .Where(i => startDate is null || i.EndDate >= startDate)
            .Where(i => endDate is null || i.StartDate <= endDate)
            .Where(i => statuses is null || statuses.Count == 0 || statuses.Contains(i.Status))
            .Where(i => string.IsNullOrEmpty(currencyCode) || string.Equals(i.CurrencyCode, currencyCode, StringComparison.OrdinalIgnoreCase))
            .Where(i => allocated is null || allocated.Contains(i.Id))
            .OrderByDescending(i => i.GenerationDate)
            .ThenBy(i => i.Name);
    }

    private static IEnumerable<AgreementEntity> AgreementsOf(StoreData data, ClaimOrSettlementEntity item)
        => item.Agreements.Select(line => data.FindAgreement(item.TenantKey, line.AgreementId)).OfType<AgreementEntity>();

    /// <summary>Soft delete: DeletedOn = today on every listed item.</summary>
    private static IResult Delete(InMemoryStore store, ApiContext caller, IEnumerable<Guid>? ids, bool isSettlement)
        => Bulk(store, caller, ids, isSettlement, _ => true, (data, item) =>
        {
            item.DeletedOn = DateOnly.FromDateTime(DateTime.UtcNow);
            data.LogActivity(caller, isSettlement ? ActivityLogEvent.SettlementDeleted : ActivityLogEvent.ClaimDeleted, item);
        });

    private static IResult ChangeStatus(InMemoryStore store, ApiContext caller, IEnumerable<Guid>? ids, bool isSettlement,
        ClaimStatus[] from, ClaimStatus to, ActivityLogEvent activityEvent)
        => Bulk(store, caller, ids, isSettlement, item => from.Contains(item.Status), (data, item) =>
        {
            var oldStatus = item.Status;
            item.Status = to;
            data.LogActivity(caller, activityEvent, item, new { oldStatus = (int)oldStatus, newStatus = (int)to });
        });

    /// <summary>
    /// All or nothing: 403 unless the caller is an internal user with Write on the part and on every
    /// item; 404 for an unknown, deleted or other-kind id; 400 for no ids; 409 when an item is not
    /// in a status the action applies to. Otherwise changes every item.
    /// </summary>
    private static IResult Bulk(InMemoryStore store, ApiContext caller, IEnumerable<Guid>? ids, bool isSettlement,
        Func<ClaimOrSettlementEntity, bool> applies, Action<StoreData, ClaimOrSettlementEntity> change)
        => store.Write(data =>
        {
            var permissions = data.PermissionsFor(caller.UserKey, caller.Tenant);
            if (permissions is null
                || !permissions.UserType.IsInternal()
                || !(isSettlement ? permissions.HasSettlementsWritePermission : permissions.HasClaimsWritePermission))
            {
                return ApiResults.Status(StatusCodes.Status403Forbidden);
            }

            var items = new List<ClaimOrSettlementEntity>();
            foreach (var id in (ids ?? []).Distinct())
            {
                var item = data.FindItem(caller.Tenant, id);
                if (item is null || item.IsSettlement != isSettlement || item.DeletedOn is not null)
                {
                    return ApiResults.Status(StatusCodes.Status404NotFound);
                }

                if (data.AccessToItem(caller.UserKey, item) != PermissionType.Write)
                {
                    return ApiResults.Status(StatusCodes.Status403Forbidden);
                }

                items.Add(item);
            }

            if (items.Count == 0)
            {
                return ApiResults.Status(StatusCodes.Status400BadRequest);
            }

            if (!items.All(applies))
            {
                return ApiResults.Status(StatusCodes.Status409Conflict);
            }

            items.ForEach(item => change(data, item));
            return ApiResults.Done();
        });

    private static DownloadRequestEntity? FindDownload(StoreData data, ApiContext caller, Func<DownloadRequestEntity, bool> match)
        => data.DownloadRequests.FirstOrDefault(d => d.TenantKey == caller.Tenant
            && d.Type == DownloadType.ListingErpDownload
            && d.RequestedBy == caller.UserKey
            && match(d));

    /// <summary>
    /// One row per agreement line (one row for an item without lines): the item's fields, the line's
    /// agreement, values and tax, then the tenant's ERP columns. A line's own ERP values and tax win;
    /// otherwise the nearest settings-hierarchy node that has one gives it.
    /// </summary>
    private static string ErpCsv(StoreData data, List<ClaimOrSettlementEntity> items)
    {
        var tenantKey = items.FirstOrDefault()?.TenantKey;
        var erpColumns = tenantKey is { } key ? data.SettingsOf(key).AdditionalErpOutputColumns : [];
        var csv = new StringBuilder();
        AppendRow(csv, ["Id", "Name", "Status", "TradingPartner", "StartDate", "EndDate", "Currency", "GenerationDate", "Value",
            "AgreementId", "AgreementName", "AgreementType", "Category", "AgreementValue", "AdjustmentValue", "LineTotal", "TaxCode", "TaxRate", .. erpColumns]);
        foreach (var item in items)
        {
            string[] itemFields = [item.Id.ToString(), item.Name, item.Status.ToString(), data.PartnerName(item.TradingPartnerId),
                Date(item.StartDate), Date(item.EndDate), item.CurrencyCode, item.GenerationDate.ToString("O", CultureInfo.InvariantCulture), Number(item.Value)];
            if (item.Agreements.Count == 0)
            {
                AppendRow(csv, [.. itemFields, .. Enumerable.Repeat("", 9 + erpColumns.Count)]);
            }

            foreach (var line in item.Agreements)
            {
                var agreement = data.FindAgreement(item.TenantKey, line.AgreementId);
                var nodes = SettingsNodesFor(data, item, agreement).ToList();
                var tax = line.SelectedTax ?? nodes.Select(n => n.SelectedTax).FirstOrDefault(t => t is not null);
                AppendRow(csv, [.. itemFields, line.AgreementId, agreement?.Name ?? "", agreement?.Type.ToString() ?? "", agreement?.Category ?? "",
                    Number(line.Value), Number(line.AdjustmentValue), Number(line.Value is null ? null : line.Value + line.AdjustmentValue),
                    tax?.Code ?? "", Number(tax?.Rate),
                    .. erpColumns.Select(column => line.ErpColumnValues.GetValueOrDefault(column)
                        ?? nodes.Select(n => n.ErpHeaderValues?.GetValueOrDefault(column)).FirstOrDefault(v => v is not null)
                        ?? "")]);
            }
        }

        return csv.ToString();
    }

    /// <summary>Settings nodes that apply to the item's agreement, most specific (most keys set) first.</summary>
    private static IEnumerable<SettingsNodeEntity> SettingsNodesFor(StoreData data, ClaimOrSettlementEntity item, AgreementEntity? agreement)
        => data.SettingsNodes
            .Where(n => n.TenantKey == item.TenantKey
                && (n.TradingPartnerId is null || n.TradingPartnerId == item.TradingPartnerId)
                && (n.AgreementType is null || n.AgreementType == agreement?.Type)
                && (n.AgreementSubType is null || n.AgreementSubType.SubTypeId == agreement?.SubTypeId))
            .OrderByDescending(n => (n.TradingPartnerId is null ? 0 : 1) + (n.AgreementType is null ? 0 : 1) + (n.AgreementSubType is null ? 0 : 1));

    private static string Date(DateOnly date)
        => date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    private static string Number(decimal? value)
        => value?.ToString(CultureInfo.InvariantCulture) ?? "";

    private static void AppendRow(StringBuilder csv, IEnumerable<string> fields)
        => csv.AppendJoin(',', fields.Select(f => f.IndexOfAny([',', '"', '\r', '\n']) >= 0 ? $"\"{f.Replace("\"", "\"\"")}\"" : f)).Append("\r\n");
}
