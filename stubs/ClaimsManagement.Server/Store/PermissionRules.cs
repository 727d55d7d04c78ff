// Stands in for the backend's permissions service: who may see and change what, from user types and permission groups.
using ClaimsManagement.Shared.Features.Permissions;
using ClaimsManagement.Shared.Features.Shared;

namespace ClaimsManagement.Server.Store;

/// <summary>
/// Access rules over StoreData (call inside InMemoryStore.Read/Write):
/// PlatformAdmin and TenantAdmin have Write on everything of their tenant; a User gets Read or
/// Write through the permission groups they are in (partner, category and claims/settlements
/// scope; Write wins over Read); a Collaborator sees the claims/settlements of the partners they
/// collaborate on, in the statuses collaborators may see (Write where they are a lead
/// collaborator). A part (claims or settlements) the tenant has switched off grants nothing.
/// </summary>
public static class PermissionRules
{
    public static UserType? UserTypeIn(this StoreData data, Guid userKey, Guid tenantKey)
        => data.FindUser(userKey)?.Tenants.FirstOrDefault(m => m.TenantKey == tenantKey)?.UserType;

    public static bool IsAdmin(this UserType userType)
        => userType is UserType.PlatformAdmin or UserType.TenantAdmin;

    public static bool IsInternal(this UserType userType)
        => userType != UserType.Collaborator;

    /// <summary>The caller's flags for a tenant (api/permissions-service/user-permissions), or null when not a member.</summary>
    public static UserPermissions? PermissionsFor(this StoreData data, Guid userKey, Guid tenantKey)
    {
        var userType = data.UserTypeIn(userKey, tenantKey);
        var tenant = data.FindTenant(tenantKey);
        if (userType is null || tenant is null)
        {
            return null;
        }

        var claims = PartAccess(data, userKey, tenantKey, userType.Value, isSettlements: false);
        var settlements = PartAccess(data, userKey, tenantKey, userType.Value, isSettlements: true);
        return new UserPermissions(
            hasAnyClaimsPermissions: tenant.ClaimsEnabled && claims is not null,
            hasClaimsWritePermission: tenant.ClaimsEnabled && claims == PermissionType.Write,
            hasAnySettlementsPermissions: tenant.SettlementsEnabled && settlements is not null,
            hasSettlementsWritePermission: tenant.SettlementsEnabled && settlements == PermissionType.Write,
            userType: userType.Value);
    }

    /// <summary>Best access to the claims (or settlements) part as a whole; collaborators never get Write here.</summary>
    private static PermissionType? PartAccess(StoreData data, Guid userKey, Guid tenantKey, UserType userType, bool isSettlements)
    {
        if (userType.IsAdmin())
        {
            return PermissionType.Write;
        }

        if (userType == UserType.Collaborator)
        {
            return data.CollaboratorPartnerIds(userKey, tenantKey).Any() ? PermissionType.Read : null;
        }

        return Best(GroupsOf(data, userKey, tenantKey, isSettlements).Select(g => (PermissionType?)g.PermissionType));
    }

    /// <summary>The User's permission groups that apply to claims (or settlements).</summary>
    public static IEnumerable<PermissionGroupEntity> GroupsOf(this StoreData data, Guid userKey, Guid tenantKey, bool isSettlements)
        => data.PermissionGroups.Where(g => g.TenantKey == tenantKey
            && g.Users.Contains(userKey)
            && ((isSettlements ? g.AppliesToSettlements : g.AppliesToClaims) ?? true));

    /// <summary>Partners a Collaborator works for (as collaborator or lead).</summary>
    public static IEnumerable<Guid> CollaboratorPartnerIds(this StoreData data, Guid userKey, Guid tenantKey)
        => data.TradingPartners
            .Where(p => p.TenantKey == tenantKey && (p.CollaboratorUserIds.Contains(userKey) || p.LeadCollaboratorUserIds.Contains(userKey)))
            .Select(p => p.Id);

    /// <summary>Partner → Collaborator / LeadCollaborator for a Collaborator user.</summary>
    public static Dictionary<Guid, CollaboratorPermissionType> CollaboratorPermissions(this StoreData data, Guid userKey, Guid tenantKey)
        => data.TradingPartners
            .Where(p => p.TenantKey == tenantKey && (p.CollaboratorUserIds.Contains(userKey) || p.LeadCollaboratorUserIds.Contains(userKey)))
            .ToDictionary(
                p => p.Id,
                p => p.LeadCollaboratorUserIds.Contains(userKey) ? CollaboratorPermissionType.LeadCollaborator : CollaboratorPermissionType.Collaborator);

    /// <summary>Access to one trading partner in the claims (or settlements) part; null = none.</summary>
    public static PermissionType? AccessToPartner(this StoreData data, Guid userKey, Guid tenantKey, Guid partnerId, bool isSettlements)
    {
        var userType = data.UserTypeIn(userKey, tenantKey);
        var tenant = data.FindTenant(tenantKey);
        if (userType is null || tenant is null || !(isSettlements ? tenant.SettlementsEnabled : tenant.ClaimsEnabled))
        {
            return null;
        }

        if (userType.Value.IsAdmin())
        {
            return PermissionType.Write;
        }

        if (userType == UserType.Collaborator)
        {
            var partner = data.FindPartner(tenantKey, partnerId);
            if (partner is null)
            {
                return null;
            }

            return partner.LeadCollaboratorUserIds.Contains(userKey)
                ? PermissionType.Write
                : partner.CollaboratorUserIds.Contains(userKey) ? PermissionType.Read : null;
        }

        return Best(data.GroupsOf(userKey, tenantKey, isSettlements)
            .Where(g => g.HasAccessToAllTradingPartners || g.TradingPartners.Contains(partnerId))
            .Select(g => (PermissionType?)g.PermissionType));
    }

    /// <summary>Access to an agreement: partner access, narrowed for Users by the groups' category scope.</summary>
    public static PermissionType? AccessToAgreement(this StoreData data, Guid userKey, AgreementEntity agreement)
    {
        var isSettlements = agreement.Kind == AgreementKind.Settlement;
        var userType = data.UserTypeIn(userKey, agreement.TenantKey);
        if (userType is not UserType.User)
        {
            return data.AccessToPartner(userKey, agreement.TenantKey, agreement.TradingPartnerId, isSettlements);
        }

        var tenant = data.FindTenant(agreement.TenantKey);
        if (tenant is null || !(isSettlements ? tenant.SettlementsEnabled : tenant.ClaimsEnabled))
        {
            return null;
        }

        return Best(data.GroupsOf(userKey, agreement.TenantKey, isSettlements)
            .Where(g => g.HasAccessToAllTradingPartners || g.TradingPartners.Contains(agreement.TradingPartnerId))
            .Where(g => CoversCategory(g, agreement.Category))
            .Select(g => (PermissionType?)g.PermissionType));
    }

    private static bool CoversCategory(PermissionGroupEntity group, string? category)
        => group.HasAccessToAllCategories
            || (string.IsNullOrEmpty(category)
                ? group.IncludeUncategorisedAgreements
                : group.Categories.Contains(category, StringComparer.OrdinalIgnoreCase));

    /// <summary>
    /// Access to a claim/settlement (deleted ones included): Users through any of its agreements
    /// (or its partner when it has none); Collaborators only in CollaboratorShared.AllowedStatuses.
    /// </summary>
    public static PermissionType? AccessToItem(this StoreData data, Guid userKey, ClaimOrSettlementEntity item)
    {
        var userType = data.UserTypeIn(userKey, item.TenantKey);
        if (userType == UserType.Collaborator && !CollaboratorShared.AllowedStatuses.Contains(item.Status))
        {
            return null;
        }

        if (userType is UserType.User && item.Agreements.Count > 0)
        {
            return Best(item.Agreements
                .Select(line => data.FindAgreement(item.TenantKey, line.AgreementId))
                .Where(a => a is not null)
                .Select(a => data.AccessToAgreement(userKey, a!)));
        }

        return data.AccessToPartner(userKey, item.TenantKey, item.TradingPartnerId, item.IsSettlement);
    }

    /// <summary>Live (not deleted) claims or settlements of the tenant that the user may see.</summary>
    public static IEnumerable<ClaimOrSettlementEntity> VisibleItems(this StoreData data, Guid userKey, Guid tenantKey, bool isSettlement)
        => data.LiveItems(tenantKey, isSettlement).Where(item => data.AccessToItem(userKey, item) is not null);

    /// <summary>Trading partners of the tenant the user may see (or, with writeOnly, change) in a part.</summary>
    public static IEnumerable<TradingPartnerEntity> VisiblePartners(this StoreData data, Guid userKey, Guid tenantKey, bool isSettlements, bool writeOnly)
        => data.TradingPartners
            .Where(p => p.TenantKey == tenantKey)
            .Where(p => data.AccessToPartner(userKey, tenantKey, p.Id, isSettlements) is { } access
                && (!writeOnly || access == PermissionType.Write));

    private static PermissionType? Best(IEnumerable<PermissionType?> accesses)
    {
        PermissionType? best = null;
        foreach (var access in accesses)
        {
            if (access == PermissionType.Write)
            {
                return PermissionType.Write;
            }

            best ??= access;
        }

        return best;
    }
}
