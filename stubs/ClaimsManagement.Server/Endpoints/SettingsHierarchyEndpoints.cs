// Stands in for the backend's settings-hierarchy API: a node's own and inherited values, upsert, and the page's tenant reference data.
using ClaimsManagement.Server.Endpoints.Shared;
using ClaimsManagement.Server.Store;
using ClaimsManagement.Shared.Features.SettingsHierarchy;
using ClaimsManagement.Shared.Features.Shared;
using static ClaimsManagement.Shared.Features.SettingsHierarchy.GetSettingsRequest;

namespace ClaimsManagement.Server.Endpoints;

public static class SettingsHierarchyEndpoints
{
    public static RouteGroupBuilder MapSettingsHierarchyEndpoints(this RouteGroupBuilder api)
    {
        // The node stored for exactly this key (id null when none) with, per section, its own value
        // (null = inherits) and the value of the nearest ancestor that sets it (SettingsResolution).
        api.MapPost("settings-hierarchy", (GetSettingsRequest request, ApiContext caller, InMemoryStore store) => ApiResults.Ok(store.Read(data =>
        {
            var key = KeyOf(request.TradingPartnerId, request.AgreementType, request.AgreementSubType?.SubTypeId, request.AgreementSubType?.ChannelId);
            var node = data.FindSettingsNode(caller.Tenant, key);
            var inherited = data.InheritedSettings(caller.Tenant, key);
            return new SettingsWithInheritedValues(
                node?.Id,
                node?.Frequency is { } frequency
                    ? new SchedulingValues(frequency, node.GracePeriod ?? inherited.GracePeriod, node.GroupingLevel, node.CustomCalendar)
                    : null!,
                new SchedulingValues(inherited.Frequency, inherited.GracePeriod, inherited.GroupingLevel, inherited.CustomCalendar),
                ToTax(node?.SelectedTax),
                ToTax(inherited.SelectedTax),
                node?.ErpHeaderValues,
                inherited.ErpHeaderValues,
                node?.Workflow,
                inherited.Workflow,
                node?.PreApprovalRequired,
                inherited.PreApprovalRequired,
                node?.PostingRequired,
                inherited.PostingRequired,
                node?.GranularityLevel is { } level ? new Granularity(level, node.DimensionGranularity) : null!,
                new Granularity(inherited.GranularityLevel, inherited.DimensionGranularity));
        })))
            .RequireTenant();

        // Admins only. Upserts the node (by id, else by key). Below tenant level a null section
        // inherits: scheduling is all-or-nothing, the workflow is kept only with pre-approval on,
        // granularity inherits when no dimension choice is sent.
        api.MapPut("settings-hierarchy", (SaveSettingsRequest request, ApiContext caller, InMemoryStore store) =>
        {
            var settings = request.Settings;
            if (settings is null || !new SaveSettingsRequestValidator().Validate(request).IsValid)
            {
                return ApiResults.Status(StatusCodes.Status400BadRequest);
            }

            return store.Write(data =>
            {
                if (data.UserTypeIn(caller.UserKey, caller.Tenant)?.IsAdmin() != true)
                {
                    return ApiResults.Status(StatusCodes.Status403Forbidden);
                }

                var key = KeyOf(settings.TradingPartnerId, settings.AgreementType, settings.AgreementSubType?.SubTypeId, settings.AgreementSubType?.ChannelId);
                var tenantSettings = data.SettingsOf(caller.Tenant);
                var useCalendar = settings.Frequency == GenerationFrequency.UseCustomCalendar;
                if ((key.TradingPartnerId is { } partnerId && data.FindPartner(caller.Tenant, partnerId) is null)
                    || (useCalendar && (settings.CustomCalendar is not { } calendarId || data.FindCalendar(caller.Tenant, calendarId) is null))
                    || (settings.PreApprovalRequired == true && settings.Workflow is { } workflowId && data.FindApprovalWorkflow(caller.Tenant, workflowId) is null))
                {
                    return ApiResults.Status(StatusCodes.Status400BadRequest);
                }

                var node = (settings.Id is { } id ? data.SettingsNodes.FirstOrDefault(n => n.TenantKey == caller.Tenant && n.Id == id) : null)
                    ?? data.FindSettingsNode(caller.Tenant, key);
                if (node is null)
                {
                    node = new SettingsNodeEntity { Id = Guid.NewGuid(), TenantKey = caller.Tenant };
                    data.SettingsNodes.Add(node);
                }

                var subType = key.SubTypeId is null ? null : settings.AgreementSubType;
                node.TradingPartnerId = key.TradingPartnerId;
                node.AgreementType = key.AgreementType;
                node.AgreementSubType = subType is null
                    ? null
                    : new AgreementSubTypeEntity { CosmosId = subType.CosmosId, SubTypeId = subType.SubTypeId, Name = subType.Name, ChannelId = subType.ChannelId };

                var scheduled = settings.Frequency is not null;
                node.Frequency = settings.Frequency;
                node.GracePeriod = scheduled ? settings.GracePeriod ?? 1 : null;
                node.GroupingLevel = scheduled ? settings.GroupingLevel ?? GroupingLevel.DoNotGroup : null;
                node.CustomCalendar = useCalendar ? settings.CustomCalendar : null;
                node.SelectedTax = settings.SelectedTax is { } tax && tenantSettings.TaxCodesAndRates.Any(t => t.Code == tax.Code)
                    ? new TaxEntity { Code = tax.Code, Rate = tax.Rate }
                    : null;
                node.ErpHeaderValues = settings.ErpHeaderValues?
                    .Where(v => tenantSettings.AdditionalErpOutputColumns.Contains(v.Key))
                    .ToDictionary(v => v.Key, v => v.Value.Trim());
                node.PreApprovalRequired = settings.PreApprovalRequired;
                node.Workflow = settings.PreApprovalRequired == true ? settings.Workflow : null;
                node.PostingRequired = settings.PostingRequired;
                var ownGranularity = key.IsTenantLevel || settings.DimensionGranularity is not null;
                node.GranularityLevel = ownGranularity ? settings.GranularityLevel ?? GranularityLevel.Agreement : null;
                node.DimensionGranularity = node.GranularityLevel == GranularityLevel.Dimension
                    && settings.DimensionGranularity is { } dimension && tenantSettings.Dimensions.ContainsKey(dimension)
                        ? dimension
                        : null;
                return ApiResults.Ok(node.Id);
            });
        })
            .RequireTenant();

        // taxValues, ERP columns, agreement sub-types and the approval workflows a node can select.
        api.MapGet("tenant-details", (ApiContext caller, InMemoryStore store) => ApiResults.Ok(store.Read(data =>
        {
            var settings = data.SettingsOf(caller.Tenant);
            return new GetTenantDetailsRequest.TenantDetails(
                settings.TaxCodesAndRates.GroupBy(t => t.Code).ToDictionary(g => g.Key, g => g.First().Rate),
                [.. settings.AdditionalErpOutputColumns],
                settings.ProgramLineTypes.Select(ToSubType).ToList(),
                settings.PromotionTypes.Select(ToSubType).ToList(),
                data.ApprovalWorkflows
                    .Where(w => w.TenantKey == caller.Tenant && w.IsActive)
                    .ToDictionary(w => w.Id, w => new GetTenantDetailsRequest.Workflow(w.Name)));
        })))
            .RequireTenant();

        api.MapGet("get-custom-calendars", (ApiContext caller, InMemoryStore store) => ApiResults.Ok(store.Read(data =>
            data.CustomCalendars
                .Where(c => c.TenantKey == caller.Tenant)
                .OrderBy(c => c.Name)
                .ToDictionary(c => c.Id, c => c.Name))))
            .RequireTenant();

        api.MapGet("get-dimensions", (ApiContext caller, InMemoryStore store) => ApiResults.Ok(store.Read(data =>
            new Dictionary<string, string>(data.SettingsOf(caller.Tenant).Dimensions))))
            .RequireTenant();

        return api;
    }

    /// <summary>A sub-type only counts under an agreement type; the agreement type only below a partner or on its own.</summary>
    private static SettingsKey KeyOf(Guid? partnerId, AgreementType? agreementType, int? subTypeId, Guid? channelId)
        => agreementType is null || subTypeId is null
            ? new SettingsKey(partnerId, agreementType, null, null)
            : new SettingsKey(partnerId, agreementType, subTypeId, channelId);

    private static SelectedTax? ToTax(TaxEntity? tax)
        => tax is null ? null : new SelectedTax(tax.Code, tax.Rate);

    private static GetTenantDetailsRequest.AgreementSubType ToSubType(AgreementSubTypeEntity subType)
        => new(subType.CosmosId, subType.SubTypeId, subType.Name, subType.ChannelId);
}
