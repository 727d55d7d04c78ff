// Stands in for the backend's file store of a claim/settlement: uploads, downloads, hidden attachments, calculation evidence and the single-item ERP file.
using System.Globalization;
using System.Text;
using ClaimsManagement.Server.Endpoints.Shared;
using ClaimsManagement.Server.Store;
using ClaimsManagement.Shared.Features.Manage.Shared.Files;
using ClaimsManagement.Shared.Features.Shared;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.StaticFiles;

namespace ClaimsManagement.Server.Endpoints;

/// <summary>
/// Files are stored in the item with their bytes. Collaborators neither see nor download hidden
/// files and attachments. The ERP file is generated at once (the status check finds it ready).
/// </summary>
public static partial class ManageEndpoints
{
    /// <summary>The client's own limit: 1024 * 1000 * 100 bytes.</summary>
    private const long MaxUploadBytes = 102_400_000;

    /// <summary>The client stops offering uploads at this many files.</summary>
    private const int MaxFiles = 6;

    private static readonly FileExtensionContentTypeProvider ContentTypes = new();

    private static void MapManageFilesEndpoints(this RouteGroupBuilder api)
    {
        // multipart/form-data with one part "file"; 409 for a name the item already has or a seventh file.
        api.MapPost("upload-file/{id:guid}", async (Guid id, HttpContext http, ApiContext caller, InMemoryStore store) =>
        {
            if (http.Features.Get<IHttpMaxRequestBodySizeFeature>() is { IsReadOnly: false } limit)
            {
                limit.MaxRequestBodySize = MaxUploadBytes + 1_000_000;
            }

            if (!http.Request.HasFormContentType
                || (await http.Request.ReadFormAsync()).Files.GetFile("file") is not { Length: > 0 and <= MaxUploadBytes } file)
            {
                return ApiResults.Status(StatusCodes.Status400BadRequest);
            }

            using var content = new MemoryStream();
            await file.CopyToAsync(content);
            var name = Path.GetFileName(file.FileName);
            return store.Write(data =>
            {
                var (item, error) = Find(data, caller, id, null, Need.Write);
                if (error is not null)
                {
                    return error;
                }

                if (string.IsNullOrWhiteSpace(name) || item!.Files.Count >= MaxFiles || item.Files.Any(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)))
                {
                    return ApiResults.Status(StatusCodes.Status409Conflict);
                }

                item.Files.Add(new StoredFileEntity { Name = name, UploadedAt = DateTimeOffset.UtcNow, UploadedBy = caller.UserKey, Content = content.ToArray() });
                data.LogActivity(caller, Event(item, ActivityLogEvent.ClaimFileUploaded, ActivityLogEvent.SettlementFileUploaded), item, new { fileName = name });
                return ApiResults.Done();
            });
        }).RequireTenant();

        api.MapPost("delete-file", (DeleteFileRequest request, ApiContext caller, InMemoryStore store) => store.Write(data =>
        {
            var (item, error) = Find(data, caller, request.ClaimId, null, Need.Write);
            if (error is not null)
            {
                return error;
            }

            var file = item!.Files.FirstOrDefault(f => f.Name == request.FileName);
            if (file is null)
            {
                return ApiResults.Status(StatusCodes.Status404NotFound);
            }

            item.Files.Remove(file);
            data.LogActivity(caller, Event(item, ActivityLogEvent.ClaimFileDeleted, ActivityLogEvent.SettlementFileDeleted), item, new { fileName = file.Name });
            return ApiResults.Done();
        })).RequireTenant();

        // Hides or shows a generated attachment (found by its blob identifier) to collaborators.
        api.MapPost("hide-file", (UpdateAttachmentHiddenStatusRequest request, ApiContext caller, InMemoryStore store) => store.Write(data =>
        {
            var (item, error) = Find(data, caller, request.ClaimId, null, Need.InternalWrite);
            if (error is not null)
            {
                return error;
            }

            var attachment = item!.Attachments.FirstOrDefault(a => a.BlobIdentifier == request.Attachment?.BlobIdentifier);
            if (attachment is null)
            {
                return ApiResults.Status(StatusCodes.Status404NotFound);
            }

            attachment.Hidden = request.NewHiddenStatus;
            return ApiResults.Done();
        })).RequireTenant();

        // Raw bytes for the browser's download (fetched with x-tenant-key and the bearer token).
        api.MapGet("download-file/{id:guid}/{fileName}", (Guid id, string fileName, ApiContext caller, InMemoryStore store) => store.Read(data =>
        {
            var (item, error) = Find(data, caller, id, null, Need.See);
            var file = item?.Files.FirstOrDefault(f => f.Name == fileName && (IsInternal(data, caller) || !f.Hidden));
            return error ?? (file is null ? ApiResults.Status(StatusCodes.Status404NotFound) : FileResult(file.Content, file.Name));
        })).RequireTenant();

        api.MapGet("download-file/{id:guid}/calculation-evidence-files/{blobIdentifier}", (Guid id, string blobIdentifier, ApiContext caller, InMemoryStore store) => store.Read(data =>
        {
            var (item, error) = Find(data, caller, id, null, Need.See);
            var attachment = item?.Attachments.FirstOrDefault(a => a.BlobIdentifier == blobIdentifier && a.Content is not null && (IsInternal(data, caller) || !a.Hidden));
            return error ?? (attachment is null ? ApiResults.Status(StatusCodes.Status404NotFound) : FileResult(attachment.Content!, attachment.Name));
        })).RequireTenant();

        api.MapPost("generate-erp-download-request", (GenerateErpDownloadRequest request, ApiContext caller, InMemoryStore store) => store.Write(data =>
        {
            var (item, error) = Find(data, caller, request.ClaimId, null, Need.See);
            if (error is not null)
            {
                return error;
            }

            var now = DateTimeOffset.UtcNow;
            var download = new DownloadRequestEntity
            {
                Id = Guid.NewGuid(),
                TenantKey = item!.TenantKey,
                Type = DownloadType.SingleClaimErpDownload,
                IsSettlements = item.IsSettlement,
                ClaimOrSettlementId = item.Id,
                ItemIds = [item.Id],
                FileName = $"{string.Concat(item.Name.Select(c => char.IsLetterOrDigit(c) || c is '-' or '_' ? c : '_'))}_ERP_{now:yyyyMMddHHmmss}.csv",
                Content = ErpCsv(data, [item]),
                RequestedAt = now,
                RequestedBy = caller.UserKey,
            };
            data.DownloadRequests.Add(download);
            return ApiResults.Ok(download.Id);
        })).RequireTenant();

        api.MapPost("check-download-status-request", (CheckDownloadStatusRequest request, ApiContext caller, InMemoryStore store) => store.Read(data =>
            data.DownloadRequests.FirstOrDefault(d => d.Id == request.DownloadRequestId && d.TenantKey == caller.Tenant && d.ClaimOrSettlementId == request.ClaimId) is { } download
                ? ApiResults.Ok(new CheckDownloadStatusRequest.DownloadStatusResult(download.HasErrored, download.FileName!))
                : ApiResults.Fail<CheckDownloadStatusRequest.DownloadStatusResult>(StatusCodes.Status404NotFound))).RequireTenant();

        api.MapGet("download-generated-erp-file/{id:guid}/{fileName}", (Guid id, string fileName, ApiContext caller, InMemoryStore store) => store.Read(data =>
        {
            var (_, error) = Find(data, caller, id, null, Need.See);
            var download = data.DownloadRequests.FirstOrDefault(d => d.TenantKey == caller.Tenant && d.ClaimOrSettlementId == id && d.FileName == fileName && d.Content is not null);
            return error ?? (download is null ? ApiResults.Status(StatusCodes.Status404NotFound) : FileResult(download.Content!, download.FileName!));
        })).RequireTenant();
    }

    private static IResult FileResult(byte[] content, string name)
        => Results.File(content, ContentTypes.TryGetContentType(name, out var type) ? type : "application/octet-stream", name);

    /// <summary>
    /// The ERP output: one row per agreement line of each item, with value, adjustment, tax and
    /// the tenant's additional ERP columns. A line without its own tax or ERP value takes the one
    /// the settings hierarchy gives its agreement.
    /// </summary>
    private static byte[] ErpCsv(StoreData data, IEnumerable<ClaimOrSettlementEntity> items)
    {
        var text = new StringBuilder();
        var list = items.ToList();
        var columns = list.Count == 0 ? [] : data.SettingsOf(list[0].TenantKey).AdditionalErpOutputColumns;
        string Csv(IEnumerable<object?> values) => string.Join(",", values.Select(v =>
        {
            var s = Convert.ToString(v, CultureInfo.InvariantCulture) ?? "";
            return s.IndexOfAny([',', '"', '\n', '\r']) >= 0 ? $"\"{s.Replace("\"", "\"\"")}\"" : s;
        }));

        text.AppendLine(Csv(new[] { "Name", "TradingPartner", "StartDate", "EndDate", "Currency", "AgreementId", "ExternalId", "AgreementName",
            "Value", "Adjustment", "Total", "TaxCode", "TaxRate", "Tax", "TotalPlusTax" }.Concat(columns)));
        foreach (var item in list)
        {
            foreach (var line in item.Agreements)
            {
                var agreement = data.FindAgreement(item.TenantKey, line.AgreementId);
                var tax = line.SelectedTax ?? (agreement is null ? null : SettingNode(data, item, n => n.SelectedTax is not null, agreement)?.SelectedTax);
                var total = (line.Value ?? 0m) + line.AdjustmentValue;
                var taxValue = Math.Round(total * (tax?.Rate ?? 0m) / 100m, 2);
                var erp = columns.Select(c => line.ErpColumnValues.TryGetValue(c, out var v)
                    ? v
                    : agreement is null ? "" : SettingNode(data, item, n => n.ErpHeaderValues?.ContainsKey(c) == true, agreement)?.ErpHeaderValues![c] ?? "");
                text.AppendLine(Csv(new object?[] { item.Name, data.PartnerName(item.TradingPartnerId), item.StartDate.ToString("yyyy-MM-dd"), item.EndDate.ToString("yyyy-MM-dd"),
                    item.CurrencyCode, line.AgreementId, agreement?.ExternalId, agreement?.Name, line.Value, line.AdjustmentValue, total, tax?.Code, tax?.Rate, taxValue, total + taxValue }
                    .Concat(erp)));
            }
        }

        return Encoding.UTF8.GetBytes(text.ToString());
    }
}
