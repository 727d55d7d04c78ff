// Stands in for the backend's database: all stored data, loaded from seed.json, with the lookups every endpoint needs.
using System.Text.Json.Serialization;

namespace ClaimsManagement.Server.Store;

/// <summary>
/// Everything the stand-in stores. Only touch it inside InMemoryStore.Read/Write (they hold the
/// lock). Lists are the tables; the methods below are the common lookups.
/// </summary>
public class StoreData
{
    public List<TenantEntity> Tenants { get; set; } = [];
    public List<UserEntity> Users { get; set; } = [];
    public List<CurrencyEntity> Currencies { get; set; } = [];
    public List<TenantSettingsEntity> TenantSettings { get; set; } = [];
    public List<TradingPartnerEntity> TradingPartners { get; set; } = [];
    public List<AgreementEntity> Agreements { get; set; } = [];
    public List<SettingsNodeEntity> SettingsNodes { get; set; } = [];
    public List<CustomCalendarEntity> CustomCalendars { get; set; } = [];
    public List<WorkflowGroupEntity> WorkflowGroups { get; set; } = [];
    public List<ApprovalWorkflowEntity> ApprovalWorkflows { get; set; } = [];
    public List<PermissionGroupEntity> PermissionGroups { get; set; } = [];
    public List<ClaimOrSettlementEntity> ClaimsAndSettlements { get; set; } = [];
    public List<PaymentEntity> Payments { get; set; } = [];
    /// <summary>Append only: InMemoryStore.Write pushes every notification appended here over SignalR.</summary>
    public List<NotificationEntity> Notifications { get; set; } = [];
    public List<ActivityEntryEntity> Activities { get; set; } = [];
    public List<BulkActionEntity> BulkActions { get; set; } = [];
    public List<DownloadRequestEntity> DownloadRequests { get; set; } = [];

    /// <summary>Client id / name stamped on new notifications (the client shows only its own); from appsettings.</summary>
    [JsonIgnore]
    public string NotificationClientId { get; set; } = "";

    [JsonIgnore]
    public string NotificationClientName { get; set; } = "";

    public TenantEntity? FindTenant(Guid tenantKey)
        => Tenants.FirstOrDefault(t => t.Key == tenantKey);

    public TenantEntity? FindTenantByIdentifier(string tenantIdentifier)
        => Tenants.FirstOrDefault(t => string.Equals(t.TenantIdentifier, tenantIdentifier, StringComparison.OrdinalIgnoreCase));

    public UserEntity? FindUser(Guid userKey)
        => Users.FirstOrDefault(u => u.Key == userKey);

    /// <summary>Users that belong to the tenant (any UserType).</summary>
    public IEnumerable<UserEntity> UsersOfTenant(Guid tenantKey)
        => Users.Where(u => u.Tenants.Any(m => m.TenantKey == tenantKey));

    public TenantSettingsEntity SettingsOf(Guid tenantKey)
    {
        var settings = TenantSettings.FirstOrDefault(s => s.TenantKey == tenantKey);
        if (settings is null)
        {
            settings = new TenantSettingsEntity { TenantKey = tenantKey };
            TenantSettings.Add(settings);
        }
        return settings;
    }

    /// <summary>The tenant's default currency (the one marked default, else its first), or null if it has none.</summary>
    public TenantCurrencyEntity? DefaultCurrencyOf(Guid tenantKey)
    {
        var currencies = SettingsOf(tenantKey).Currencies;
        return currencies.FirstOrDefault(c => c.Default) ?? currencies.FirstOrDefault();
    }

    /// <summary>Catalogue symbol of a currency code; the code itself when unknown.</summary>
    public string SymbolOf(string currencyCode)
        => Currencies.FirstOrDefault(c => string.Equals(c.Code, currencyCode, StringComparison.OrdinalIgnoreCase))?.Symbol ?? currencyCode;

    public TradingPartnerEntity? FindPartner(Guid tenantKey, Guid partnerId)
        => TradingPartners.FirstOrDefault(p => p.TenantKey == tenantKey && p.Id == partnerId);

    public string PartnerName(Guid partnerId)
        => TradingPartners.FirstOrDefault(p => p.Id == partnerId)?.Name ?? "";

    public AgreementEntity? FindAgreement(Guid tenantKey, string agreementId)
        => Agreements.FirstOrDefault(a => a.TenantKey == tenantKey && a.Id == agreementId);

    /// <summary>A claim or settlement of the tenant (deleted ones included).</summary>
    public ClaimOrSettlementEntity? FindItem(Guid tenantKey, Guid id)
        => ClaimsAndSettlements.FirstOrDefault(c => c.TenantKey == tenantKey && c.Id == id);

    /// <summary>Claims (isSettlement false) or settlements of the tenant that are not deleted.</summary>
    public IEnumerable<ClaimOrSettlementEntity> LiveItems(Guid tenantKey, bool isSettlement)
        => ClaimsAndSettlements.Where(c => c.TenantKey == tenantKey && c.IsSettlement == isSettlement && c.DeletedOn is null);

    public CustomCalendarEntity? FindCalendar(Guid tenantKey, Guid calendarId)
        => CustomCalendars.FirstOrDefault(c => c.TenantKey == tenantKey && c.Id == calendarId);

    public WorkflowGroupEntity? FindWorkflowGroup(Guid tenantKey, Guid groupId)
        => WorkflowGroups.FirstOrDefault(g => g.TenantKey == tenantKey && g.Id == groupId);

    public ApprovalWorkflowEntity? FindApprovalWorkflow(Guid tenantKey, Guid workflowId)
        => ApprovalWorkflows.FirstOrDefault(w => w.TenantKey == tenantKey && w.Id == workflowId);

    public PermissionGroupEntity? FindPermissionGroup(Guid tenantKey, Guid groupId)
        => PermissionGroups.FirstOrDefault(g => g.TenantKey == tenantKey && g.Id == groupId);

    public PaymentEntity? FindPayment(Guid tenantKey, Guid paymentId)
        => Payments.FirstOrDefault(p => p.TenantKey == tenantKey && p.Id == paymentId);

    /// <summary>Next free agreement InternalId across the store.</summary>
    public int NextAgreementInternalId()
        => Agreements.Count == 0 ? 1 : Agreements.Max(a => a.InternalId) + 1;
}
