// Stands in for the backend's calculation service: api/upload-calculation sets the agreement values of newly generated claims/settlements.
// Calculation rule (applied at once, not queued): for each agreement line of each item,
//   value = round(agreement.AnnualValue × D / 365, 2, away from zero), where D = the number of days of the
//   item's period [StartDate, EndDate] that fall within the agreement's [StartDate, EndDate], both inclusive;
//   an agreement without an AnnualValue gives 0. Adjustments are left as they are.
// Each item gets an "Evidence" attachment calculation-evidence.csv listing these inputs per line (it replaces
// an earlier one), and a ClaimAdjusted / SettlementAdjusted activity with the old and new values.
using System.Globalization;
using System.Text;
using ClaimsManagement.Server.Endpoints.Shared;
using ClaimsManagement.Server.Store;
using ClaimsManagement.Shared.Features.Generate.Shared;
using ClaimsManagement.Shared.Features.Permissions;
using ClaimsManagement.Shared.Features.Shared;

namespace ClaimsManagement.Server.Endpoints;

public static class CalculationEndpoints
{
    private const string EvidenceFileName = "calculation-evidence.csv";

    public static RouteGroupBuilder MapCalculationEndpoints(this RouteGroupBuilder api)
    {
        // 404 when an id is not a live claim (isClaims) / settlement of the tenant, 403 without write access; nothing changes then.
        api.MapPost("upload-calculation", (UploadCalculationRequest request, ApiContext caller, InMemoryStore store) => store.Write(data =>
        {
            var items = (request.Ids ?? []).Distinct().Select(id => data.FindItem(caller.Tenant, id)).ToList();
            if (items.Any(i => i is null || i.DeletedOn is not null || i.IsSettlement == request.IsClaims))
            {
                return ApiResults.Status(StatusCodes.Status404NotFound);
            }

            if (items.Any(i => data.AccessToItem(caller.UserKey, i!) != PermissionType.Write))
            {
                return ApiResults.Status(StatusCodes.Status403Forbidden);
            }

            foreach (var item in items.Select(i => i!))
            {
                Calculate(data, caller, item);
            }

            return ApiResults.Done();
        }))
            .RequireTenant();

        return api;
    }

    /// <summary>Days of [start, end] inside [from, to], both inclusive (0 when they do not meet).</summary>
    private static int OverlapDays(DateOnly start, DateOnly end, DateOnly from, DateOnly to)
        => Math.Max(0, (end < to ? end : to).DayNumber - (start > from ? start : from).DayNumber + 1);

    private static void Calculate(StoreData data, ApiContext caller, ClaimOrSettlementEntity item)
    {
        var now = DateTimeOffset.UtcNow;
        var oldValue = item.Value ?? 0m;
        var adjustments = new Dictionary<string, object>();
        var csv = new StringBuilder("agreementId,agreementName,periodStart,periodEnd,agreementStart,agreementEnd,daysCovered,annualValue,value\n");
        foreach (var line in item.Agreements)
        {
            var agreement = data.FindAgreement(item.TenantKey, line.AgreementId);
            var days = agreement is null ? 0 : OverlapDays(item.StartDate, item.EndDate, agreement.StartDate, agreement.EndDate);
            var annual = agreement?.AnnualValue ?? 0m;
            var value = Math.Round(annual * days / 365m, 2, MidpointRounding.AwayFromZero);
            adjustments[line.AgreementId] = new { oldValue = line.Value ?? 0m, newValue = value };
            line.Value = value;
            csv.AppendLine(string.Join(',',
                Csv(line.AgreementId), Csv(agreement?.Name ?? ""), item.StartDate.ToString("yyyy-MM-dd"), item.EndDate.ToString("yyyy-MM-dd"),
                agreement?.StartDate.ToString("yyyy-MM-dd") ?? "", agreement?.EndDate.ToString("yyyy-MM-dd") ?? "",
                days.ToString(CultureInfo.InvariantCulture), annual.ToString(CultureInfo.InvariantCulture), value.ToString(CultureInfo.InvariantCulture)));
        }

        var content = Encoding.UTF8.GetBytes(csv.ToString());
        item.Attachments.RemoveAll(a => a.Type == "Evidence" && a.Name == EvidenceFileName);
        item.Attachments.Add(new AttachmentEntity
        {
            Name = EvidenceFileName,
            BlobIdentifier = $"evidence-{item.Id}-{now:yyyyMMddHHmmssfff}.csv",
            Type = "Evidence",
            RequestedAt = now,
            GeneratedAt = now,
            Content = content,
        });
        data.LogActivity(
            caller,
            item.IsSettlement ? ActivityLogEvent.SettlementAdjusted : ActivityLogEvent.ClaimAdjusted,
            item,
            new { oldValue, newValue = item.Value ?? 0m, adjustments });
    }

    private static string Csv(string text)
        => text.IndexOfAny([',', '"', '\n']) < 0 ? text : $"\"{text.Replace("\"", "\"\"")}\"";
}
