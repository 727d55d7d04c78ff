// Stands in for the backend's generation API: agreement picker, existing items, settings combination, calendars, duplicate-name check, generate claims/settlements.
using ClaimsManagement.Server.Endpoints.Shared;
using ClaimsManagement.Server.Store;
using ClaimsManagement.Shared.Features.Generate.GenerateClaim;
using ClaimsManagement.Shared.Features.Generate.GenerateSettlement;
using ClaimsManagement.Shared.Features.Generate.Shared;
using ClaimsManagement.Shared.Features.Permissions;
using ClaimsManagement.Shared.Features.Shared;

namespace ClaimsManagement.Server.Endpoints;

public static class GenerateEndpoints
{
    /// <summary>What claim and settlement generation criteria have in common.</summary>
    private sealed record Criteria(
        string Name,
        Guid TradingPartnerId,
        string[] AgreementIds,
        int GracePeriod,
        GenerationFrequency Frequency,
        DateOnly? OneOffEndDate,
        DateOnly? EarliestStartDate,
        Guid? CalendarId);

    private sealed record PlannedItem(DateOnly StartDate, DateOnly EndDate, string Name);

    /// <summary>The agreements and the items that generation would create, or the status that refuses it.</summary>
    private sealed record Plan(int? RefusedWith, List<AgreementEntity> Agreements, List<PlannedItem> Items);

    public static RouteGroupBuilder MapGenerateEndpoints(this RouteGroupBuilder api)
    {
        // The partner's active claim (isClaims) or settlement agreements the caller may change, name contains the term.
        api.MapGet("searchable-partner-agreements/{tradingPartnerId:guid}", (Guid tradingPartnerId, string? agreementName, bool? isClaims, ApiContext caller, InMemoryStore store)
            => ApiResults.Ok(store.Read(data => data.Agreements
                .Where(a => a.TenantKey == caller.Tenant
                    && a.TradingPartnerId == tradingPartnerId
                    && a.IsActive
                    && a.Kind == (isClaims == false ? AgreementKind.Settlement : AgreementKind.Claim)
                    && SharedEndpoints.NameMatches(a.Name, agreementName)
                    && data.AccessToAgreement(caller.UserKey, a) == PermissionType.Write)
                .OrderBy(a => a.Name)
                .Select(ToPickerAgreement)
                .ToArray())))
            .RequireTenant();

        // Live items carrying any of the agreements, latest end date first (the client takes [0] as the latest).
        api.MapPost("check-latest-claims", (GetExistingClaimsRequest request, ApiContext caller, InMemoryStore store)
            => ApiResults.Ok(store.Read(data => Existing(data, caller.Tenant, request.AgreementIds, isSettlement: false)
                .Select(e => new GetExistingClaimsRequest.PreExistingClaim(e.Item.Id, e.Item.EndDate, e.Item.Value, e.Item.Name, e.AgreementName, data.SymbolOf(e.Item.CurrencyCode)))
                .ToArray())))
            .RequireTenant();

        api.MapPost("check-latest-settlement", (GetExistingSettlementsRequest request, ApiContext caller, InMemoryStore store)
            => ApiResults.Ok(store.Read(data => Existing(data, caller.Tenant, request.AgreementIds, isSettlement: true)
                .Select(e => new GetExistingSettlementsRequest.PreExistingSettlement(e.Item.Id, e.Item.EndDate, e.Item.Value, e.Item.Name, e.AgreementName, data.SymbolOf(e.Item.CurrencyCode)))
                .ToArray())))
            .RequireTenant();

        // Each agreement's scheduling from the settings hierarchy (the partner's when no agreement
        // is named). One frequency shared by all is kept; differing ones give the finest
        // month-based one among them (Monthly when none is month-based); the longest grace period wins.
        api.MapPost("get-settings-combination-for-agreements", (GetSettingsCombinationForAgreementsRequest request, ApiContext caller, InMemoryStore store)
            => ApiResults.Ok(store.Read(data =>
            {
                var agreements = (request.AgreementIds ?? [])
                    .Select(id => data.FindAgreement(caller.Tenant, id))
                    .OfType<AgreementEntity>()
                    .ToList();
                var resolved = agreements.Count > 0
                    ? agreements.Select(a => data.ResolveSettings(a)).ToList()
                    : [data.ResolveSettings(caller.Tenant, new SettingsKey(request.TradingPartnerId, null, null, null))];
                var frequencies = resolved.Select(r => r.Frequency).Distinct().ToList();
                var frequency = frequencies.Count == 1
                    ? frequencies[0]
                    : frequencies.Where(f => f <= GenerationFrequency.Annually).DefaultIfEmpty(GenerationFrequency.Monthly).Min();
                return new ClaimGenerationSettings(frequency, resolved.Max(r => r.GracePeriod));
            })))
            .RequireTenant();

        api.MapGet("get-custom-calendars-for-generation", (ApiContext caller, InMemoryStore store) => ApiResults.Ok(store.Read(data =>
            data.CustomCalendars
                .Where(c => c.TenantKey == caller.Tenant)
                .OrderBy(c => c.Name)
                .Select(c => new GetCustomCalendarsRequest.CustomCalendar(
                    c.Id, c.Name, c.Periods.Select(p => p.EndDate).Order().ToArray(), c.StartDate, c.EndDate))
                .ToArray())))
            .RequireTenant();

        // true = a name generation would produce is already taken by a live claim (settlement).
        api.MapPost("check-duplicate-names-on-generate", (CheckDuplicateClaimNamesOnGenerateRequest request, ApiContext caller, InMemoryStore store)
            => CheckDuplicates(store, caller, FromClaims(request.Criteria), isSettlement: false))
            .RequireTenant();

        api.MapPost("check-duplicate-settlement-names-on-generate", (CheckDuplicateSettlementNamesOnGenerateRequest request, ApiContext caller, InMemoryStore store)
            => CheckDuplicates(store, caller, FromSettlements(request.Criteria), isSettlement: true))
            .RequireTenant();

        api.MapPost("generate-claims", (GenerateClaimsRequest request, ApiContext caller, InMemoryStore store)
            => new GenerateClaimsRequestValidator().Validate(request).IsValid
                ? Generate(store, caller, FromClaims(request.Criteria), isSettlement: false)
                : ApiResults.Status(StatusCodes.Status400BadRequest))
            .RequireTenant();

        api.MapPost("generate-settlements", (GenerateSettlementsRequest request, ApiContext caller, InMemoryStore store)
            => new GenerateSettlementsRequestValidator().Validate(request).IsValid
                ? Generate(store, caller, FromSettlements(request.Criteria), isSettlement: true)
                : ApiResults.Status(StatusCodes.Status400BadRequest))
            .RequireTenant();

        return api;
    }

    private static Criteria? FromClaims(ClaimGenerationCriteria? c)
        => c is null ? null : new(c.Name, c.TradingPartnerId, c.AgreementIds, c.GracePeriod, c.Frequency, c.OneOffEndDate, c.EarliestStartDate, c.CalendarId);

    private static Criteria? FromSettlements(SettlementGenerationCriteria? c)
        => c is null ? null : new(c.Name, c.TradingPartnerId, c.AgreementIds, c.GracePeriod, c.Frequency, c.OneOffEndDate, c.EarliestStartDate, c.CalendarId);

    private static Agreement ToPickerAgreement(AgreementEntity a)
        => new(a.Id, a.Name, a.Type, a.StartDate, a.EndDate, a.CurrencyCode);

    private static IEnumerable<(ClaimOrSettlementEntity Item, string AgreementName)> Existing(StoreData data, Guid tenantKey, string[]? agreementIds, bool isSettlement)
    {
        var ids = (agreementIds ?? []).ToHashSet();
        return data.LiveItems(tenantKey, isSettlement)
            .Select(item => (Item: item, Line: item.Agreements.FirstOrDefault(l => ids.Contains(l.AgreementId))))
            .Where(e => e.Line is not null)
            .OrderByDescending(e => e.Item.EndDate)
            .ThenByDescending(e => e.Item.GenerationDate)
            .Select(e => (e.Item, data.FindAgreement(tenantKey, e.Line!.AgreementId)?.Name ?? e.Line.AgreementId))
            .ToList();
    }

    private static IResult CheckDuplicates(InMemoryStore store, ApiContext caller, Criteria? criteria, bool isSettlement) => store.Read(data =>
    {
        var plan = MakePlan(data, caller, criteria, isSettlement);
        if (plan.RefusedWith is { } status)
        {
            return ApiResults.Status(status);
        }

        var taken = data.LiveItems(caller.Tenant, isSettlement).Select(i => i.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        return ApiResults.Ok(plan.Items.Any(i => taken.Contains(i.Name)));
    });

    /// <summary>
    /// Creates one item per planned period: Draft (generated now) when its end date plus the grace
    /// period has passed, else Scheduled for that day. Each agreement line takes its tax and ERP
    /// values from the settings hierarchy; the workflow is the one the first agreement's settings
    /// select (pre-approval on), else the tenant's default workflow.
    /// </summary>
    private static IResult Generate(InMemoryStore store, ApiContext caller, Criteria? criteria, bool isSettlement) => store.Write(data =>
    {
        var plan = MakePlan(data, caller, criteria, isSettlement);
        if (plan.RefusedWith is { } status)
        {
            return ApiResults.Status(status);
        }

        var now = DateTimeOffset.UtcNow;
        var agreements = plan.Agreements;
        var currencyCode = agreements.Select(a => a.CurrencyCode).FirstOrDefault(c => !string.IsNullOrEmpty(c))
            ?? data.DefaultCurrencyOf(caller.Tenant)?.Code ?? "";
        var template = WorkflowFor(data, caller.Tenant, agreements[0]);
        var created = new List<ClaimOrSettlementEntity>();
        foreach (var planned in plan.Items)
        {
            var due = new DateTimeOffset(planned.EndDate.AddDays(criteria!.GracePeriod).ToDateTime(TimeOnly.MinValue), TimeSpan.Zero);
            var scheduled = due > now;
            var item = new ClaimOrSettlementEntity
            {
                Id = Guid.NewGuid(),
                TenantKey = caller.Tenant,
                IsSettlement = isSettlement,
                Name = planned.Name,
                TradingPartnerId = criteria.TradingPartnerId,
                StartDate = planned.StartDate,
                EndDate = planned.EndDate,
                Status = scheduled ? ClaimStatus.Scheduled : ClaimStatus.Draft,
                CurrencyCode = currencyCode,
                GenerationDate = scheduled ? due : now,
                Frequency = criteria.Frequency,
                GracePeriod = criteria.GracePeriod,
                CalendarId = criteria.Frequency == GenerationFrequency.UseCustomCalendar ? criteria.CalendarId : null,
                Agreements = agreements.Select(a =>
                {
                    var settings = data.ResolveSettings(a);
                    return new ItemAgreementLineEntity
                    {
                        AgreementId = a.Id,
                        ErpColumnValues = new Dictionary<string, string>(settings.ErpHeaderValues ?? []),
                        SelectedTax = settings.SelectedTax is { } tax ? new TaxEntity { Code = tax.Code, Rate = tax.Rate } : null,
                    };
                }).ToList(),
                Workflow = WorkflowInstanceEntity.Of(template),
            };
            data.ClaimsAndSettlements.Add(item);
            created.Add(item);
            data.LogActivity(caller, isSettlement ? ActivityLogEvent.SettlementCreated : ActivityLogEvent.ClaimCreated, item, new
            {
                partnerId = item.TradingPartnerId,
                startDate = item.StartDate,
                endDate = item.EndDate,
                frequency = (int)criteria.Frequency,
            }, $"partnerId={item.TradingPartnerId}&name={Uri.EscapeDataString(item.Name)}");
            if (scheduled)
            {
                data.LogActivity(caller, isSettlement ? ActivityLogEvent.SettlementScheduled : ActivityLogEvent.ClaimScheduled, item, new { generationDate = item.GenerationDate });
            }
        }

        if (created.Count > 0)
        {
            var single = agreements.Count == 1;
            var activityEvent = isSettlement
                ? single ? ActivityLogEvent.SettlementsGeneratedForAgreement : ActivityLogEvent.SettlementsGeneratedForAgreements
                : single ? ActivityLogEvent.ClaimsGeneratedForAgreement : ActivityLogEvent.ClaimsGeneratedForAgreements;
            var nameTemplate = created.Count > 1 ? criteria!.Name.Trim() + "_" : created[0].Name;
            data.LogActivity(
                caller,
                activityEvent,
                created.Count == 1 ? created[0] : null,
                new { partnerId = criteria!.TradingPartnerId, nameTemplate, claimsCreated = created.Count, count = agreements.Count },
                created.Count == 1 ? null : $"partnerId={criteria.TradingPartnerId}&name={Uri.EscapeDataString(nameTemplate)}");
        }

        return ApiResults.Ok(created.Select(c => c.Id).ToList());
    });

    /// <summary>
    /// Checks the criteria (400: unknown partner, agreement or calendar, or an agreement of another
    /// partner or kind; 403: an agreement the caller may not change) and lists the periods: the
    /// Shared ClaimAndSettlementDateHelper end dates over the agreements' span, only those after
    /// the latest end date of the live items already carrying these agreements (except one-off).
    /// A period starts the day after the previous end (the first at the earliest agreement start,
    /// a one-off at the earliest start date given) and never before that latest end. More than one
    /// period ⇒ names "{Name}_yyyy-MM-dd", else the name itself.
    /// </summary>
    private static Plan MakePlan(StoreData data, ApiContext caller, Criteria? criteria, bool isSettlement)
    {
        if (criteria is null || string.IsNullOrWhiteSpace(criteria.Name) || criteria.AgreementIds is not { Length: > 0 }
            || data.FindPartner(caller.Tenant, criteria.TradingPartnerId) is null)
        {
            return new Plan(StatusCodes.Status400BadRequest, [], []);
        }

        var agreements = criteria.AgreementIds.Distinct().Select(id => data.FindAgreement(caller.Tenant, id)).ToList();
        if (agreements.Any(a => a is null
                || a.TradingPartnerId != criteria.TradingPartnerId
                || a.Kind != (isSettlement ? AgreementKind.Settlement : AgreementKind.Claim)))
        {
            return new Plan(StatusCodes.Status400BadRequest, [], []);
        }

        var found = agreements.Select(a => a!).ToList();
        if (found.Any(a => data.AccessToAgreement(caller.UserKey, a) != PermissionType.Write))
        {
            return new Plan(StatusCodes.Status403Forbidden, found, []);
        }

        DateOnly[]? calendarEnds = null;
        if (criteria.Frequency == GenerationFrequency.UseCustomCalendar)
        {
            if (criteria.CalendarId is not { } calendarId || data.FindCalendar(caller.Tenant, calendarId) is not { } calendar)
            {
                return new Plan(StatusCodes.Status400BadRequest, found, []);
            }

            calendarEnds = calendar.Periods.Select(p => p.EndDate).Order().ToArray();
        }

        var oneOff = criteria.Frequency == GenerationFrequency.OneOff;
        var firstStart = found.Min(a => a.StartDate);
        var ends = ClaimAndSettlementDateHelper.GetEndDates(
                firstStart, found.Max(a => a.EndDate), criteria.Frequency, null,
                found.Select(ToPickerAgreement).ToArray(), criteria.OneOffEndDate, calendarEnds)
            .Distinct()
            .Order()
            .ToList();
        var ids = found.Select(a => a.Id).ToHashSet();
        var latest = oneOff
            ? null
            : data.LiveItems(caller.Tenant, isSettlement)
                .Where(i => i.Agreements.Any(l => ids.Contains(l.AgreementId)))
                .Select(i => (DateOnly?)i.EndDate)
                .Max();

        var periods = new List<(DateOnly Start, DateOnly End)>();
        DateOnly? previousEnd = null;
        foreach (var end in ends)
        {
            var start = oneOff ? criteria.EarliestStartDate ?? firstStart : previousEnd?.AddDays(1) ?? firstStart;
            previousEnd = end;
            if (latest is { } latestEnd)
            {
                if (end <= latestEnd)
                {
                    continue;
                }

                start = start > latestEnd ? start : latestEnd.AddDays(1);
            }

            periods.Add((start, end));
        }

        var name = criteria.Name.Trim();
        var items = periods
            .Select(p => new PlannedItem(p.Start, p.End, periods.Count > 1 ? $"{name}_{p.End:yyyy-MM-dd}" : name))
            .ToList();
        return new Plan(null, found, items);
    }

    private static ApprovalWorkflowEntity? WorkflowFor(StoreData data, Guid tenantKey, AgreementEntity agreement)
    {
        var settings = data.ResolveSettings(agreement);
        var chosen = settings.PreApprovalRequired == true && settings.Workflow is { } workflowId
            ? data.FindApprovalWorkflow(tenantKey, workflowId)
            : null;
        return chosen is { IsActive: true }
            ? chosen
            : data.ApprovalWorkflows.FirstOrDefault(w => w.TenantKey == tenantKey && w.IsActive && w.IsDefault);
    }
}
