// Stands in for the backend's settings-hierarchy resolver: finds a node's ancestors and the values it inherits (tenant → partner → agreement type → sub-type).
using ClaimsManagement.Shared.Features.Shared;

namespace ClaimsManagement.Server.Store;

/// <summary>Where a settings node sits: all null = tenant level; SubTypeId only with an AgreementType.</summary>
public sealed record SettingsKey(Guid? TradingPartnerId, AgreementType? AgreementType, int? SubTypeId, Guid? ChannelId)
{
    public static readonly SettingsKey Tenant = new(null, null, null, null);

    public static SettingsKey Of(AgreementEntity agreement)
        => new(agreement.TradingPartnerId, agreement.Type, agreement.SubTypeId, agreement.SubTypeId is null ? null : agreement.ChannelId);

    public bool IsTenantLevel => TradingPartnerId is null && AgreementType is null;
}

/// <summary>
/// The values a node ends up with, section by section, each from the nearest node that sets it.
/// Scheduling and granularity are never null (built-in defaults at the root).
/// </summary>
public sealed record ResolvedSettings(
    GenerationFrequency Frequency,
    int GracePeriod,
    GroupingLevel? GroupingLevel,
    Guid? CustomCalendar,
    TaxEntity? SelectedTax,
    Dictionary<string, string>? ErpHeaderValues,
    bool? PreApprovalRequired,
    Guid? Workflow,
    bool? PostingRequired,
    GranularityLevel GranularityLevel,
    string? DimensionGranularity);

public static class SettingsResolution
{
    /// <summary>
    /// A node matches a key when every key part the node sets equals the key's (unset = any).
    /// Nearer = deeper: a node setting the sub-type beats one setting only the type, which beats
    /// one setting only the partner; between equally deep nodes the one naming the partner wins.
    /// </summary>
    public static IEnumerable<SettingsNodeEntity> MatchingSettingsNodes(this StoreData data, Guid tenantKey, SettingsKey key)
        => data.SettingsNodes
            .Where(n => n.TenantKey == tenantKey
                && (n.TradingPartnerId is null || n.TradingPartnerId == key.TradingPartnerId)
                && (n.AgreementType is null || n.AgreementType == key.AgreementType)
                && (n.AgreementSubType is null
                    || (n.AgreementSubType.SubTypeId == key.SubTypeId && n.AgreementSubType.ChannelId == key.ChannelId)))
            .OrderByDescending(Depth);

    /// <summary>The node stored for exactly this key, or null.</summary>
    public static SettingsNodeEntity? FindSettingsNode(this StoreData data, Guid tenantKey, SettingsKey key)
        => data.MatchingSettingsNodes(tenantKey, key).FirstOrDefault(n => KeyOf(n) == key);

    /// <summary>The nodes a key inherits from, nearest first (the key's own node excluded).</summary>
    public static List<SettingsNodeEntity> SettingsAncestors(this StoreData data, Guid tenantKey, SettingsKey key)
        => data.MatchingSettingsNodes(tenantKey, key).Where(n => KeyOf(n) != key).ToList();

    /// <summary>What applies at a key: its own values where set, else the nearest ancestor's.</summary>
    public static ResolvedSettings ResolveSettings(this StoreData data, Guid tenantKey, SettingsKey key)
        => Resolve(data.MatchingSettingsNodes(tenantKey, key).ToList());

    /// <summary>What a key would inherit if it set nothing itself.</summary>
    public static ResolvedSettings InheritedSettings(this StoreData data, Guid tenantKey, SettingsKey key)
        => Resolve(data.SettingsAncestors(tenantKey, key));

    /// <summary>The settings that apply to an agreement (its partner, type and sub-type).</summary>
    public static ResolvedSettings ResolveSettings(this StoreData data, AgreementEntity agreement)
        => data.ResolveSettings(agreement.TenantKey, SettingsKey.Of(agreement));

    public static SettingsKey KeyOf(SettingsNodeEntity node)
        => new(node.TradingPartnerId, node.AgreementType, node.AgreementSubType?.SubTypeId, node.AgreementSubType?.ChannelId);

    /// <summary>Each section from the first node (nearest first) that sets it.</summary>
    private static ResolvedSettings Resolve(List<SettingsNodeEntity> chain)
    {
        var scheduling = chain.FirstOrDefault(n => n.Frequency is not null);
        var approval = chain.FirstOrDefault(n => n.PreApprovalRequired is not null);
        var granularity = chain.FirstOrDefault(n => n.GranularityLevel is not null);
        return new ResolvedSettings(
            scheduling?.Frequency ?? GenerationFrequency.Monthly,
            scheduling?.GracePeriod ?? 1,
            scheduling is null ? GroupingLevel.DoNotGroup : scheduling.GroupingLevel,
            scheduling?.CustomCalendar,
            chain.FirstOrDefault(n => n.SelectedTax is not null)?.SelectedTax,
            chain.FirstOrDefault(n => n.ErpHeaderValues is not null)?.ErpHeaderValues,
            approval?.PreApprovalRequired,
            approval?.Workflow,
            chain.FirstOrDefault(n => n.PostingRequired is not null)?.PostingRequired,
            granularity?.GranularityLevel ?? GranularityLevel.Agreement,
            granularity?.DimensionGranularity);
    }

    private static int Depth(SettingsNodeEntity node)
        => (node.AgreementSubType is null ? 0 : 4) + (node.AgreementType is null ? 0 : 2) + (node.TradingPartnerId is null ? 0 : 1);
}
