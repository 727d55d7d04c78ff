// Stands in for the backend's data model: the stored entities of every job (tenants to download requests).
using System.Text.Json.Serialization;
using ClaimsManagement.Shared.Features.AgreementsListing.Shared;
using ClaimsManagement.Shared.Features.Manage.Shared;
using ClaimsManagement.Shared.Features.Permissions;
using ClaimsManagement.Shared.Features.Shared;
using ClaimsManagement.Shared.Features.Shared.Notifications;

namespace ClaimsManagement.Server.Store;

/// <summary>
/// A customer organisation; every business entity below carries the TenantKey it belongs to.
/// TenantIdentifier is the URL slug (first path segment in the browser).
/// </summary>
public class TenantEntity
{
    public Guid Key { get; set; }
    public string Name { get; set; } = "";
    public string TenantIdentifier { get; set; } = "";
    public bool ShowSettlementsInsteadOfClaims { get; set; }
    public bool ClaimsEnabled { get; set; } = true;
    public bool SettlementsEnabled { get; set; } = true;
}

/// <summary>
/// A person who can sign in. Key is the token's user_key claim. Tenants lists the tenants the user
/// belongs to, each with the UserType the user has there.
/// </summary>
public class UserEntity
{
    public Guid Key { get; set; }
    public string Name { get; set; } = "";
    public string Email { get; set; } = "";
    public List<TenantMembership> Tenants { get; set; } = [];
}

public class TenantMembership
{
    public Guid TenantKey { get; set; }
    public UserType UserType { get; set; }
}

/// <summary>
/// Catalogue entry (code, symbol, description) shared by all tenants; tenants pick from it in their
/// settings.
/// </summary>
public class CurrencyEntity
{
    public string Code { get; set; } = "";
    public string Symbol { get; set; } = "";
    public string Description { get; set; } = "";
}

/// <summary>
/// One per tenant: the tenant settings page (currencies with one default, ERP columns, taxes,
/// categories, auto scheduling) plus the tenant reference data of the settings hierarchy
/// (agreement sub-types and granularity dimensions).
/// </summary>
public class TenantSettingsEntity
{
    public Guid TenantKey { get; set; }
    public bool EnableAutoScheduling { get; set; }
    public List<TenantCurrencyEntity> Currencies { get; set; } = [];
    public List<string> AdditionalErpOutputColumns { get; set; } = [];
    public List<TaxEntity> TaxCodesAndRates { get; set; } = [];
    public List<CategoryEntity> Categories { get; set; } = [];
    public List<AgreementSubTypeEntity> ProgramLineTypes { get; set; } = [];
    public List<AgreementSubTypeEntity> PromotionTypes { get; set; } = [];
    /// <summary>Dimension key → display name (api/get-dimensions).</summary>
    public Dictionary<string, string> Dimensions { get; set; } = [];
}

/// <summary>A currency the tenant uses; Code refers to the catalogue (CurrencyEntity).</summary>
public class TenantCurrencyEntity
{
    public Guid Id { get; set; }
    public string Code { get; set; } = "";
    public bool Default { get; set; }
    public string Description { get; set; } = "";
}

public class TaxEntity
{
    public string Code { get; set; } = "";
    public decimal Rate { get; set; }
}

/// <summary>Agreements and permission groups refer to categories by Name; Id is what api/categories shows.</summary>
public class CategoryEntity
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
}

public class AgreementSubTypeEntity
{
    public Guid CosmosId { get; set; }
    public int SubTypeId { get; set; }
    public string Name { get; set; } = "";
    public Guid? ChannelId { get; set; }
}

/// <summary>
/// A trading partner (payer) of a tenant. CollaboratorUserIds are the Collaborator users working
/// for it; LeadCollaboratorUserIds is the subset chosen as leads (ManageCollaborators page).
/// </summary>
public class TradingPartnerEntity
{
    public Guid Id { get; set; }
    public Guid TenantKey { get; set; }
    public string Name { get; set; } = "";
    public List<Guid> CollaboratorUserIds { get; set; } = [];
    public List<Guid> LeadCollaboratorUserIds { get; set; } = [];
}

/// <summary>Claim agreements and settlement agreements are two separate populations.</summary>
public enum AgreementKind
{
    Claim,
    Settlement,
}

/// <summary>
/// An agreement with a trading partner, from which claims (Kind Claim) or settlements (Kind
/// Settlement) are generated. Category is a tenant category name; null or empty = uncategorized.
/// </summary>
public class AgreementEntity
{
    public string Id { get; set; } = "";
    public int InternalId { get; set; }
    public Guid TenantKey { get; set; }
    public AgreementKind Kind { get; set; }
    public string Name { get; set; } = "";
    public AgreementType Type { get; set; }
    /// <summary>Sub-type (ProgramLine and Promotion only), matches AgreementSubTypeEntity.SubTypeId.</summary>
    public int? SubTypeId { get; set; }
    public Guid? ChannelId { get; set; }
    public string CurrencyCode { get; set; } = "";
    public Guid TradingPartnerId { get; set; }
    public DateOnly StartDate { get; set; }
    public DateOnly EndDate { get; set; }
    public AgreementAutoSchedulerStatus AutoSchedulerStatus { get; set; } = AgreementAutoSchedulerStatus.NotScheduled;
    public AutoSchedulerFailedReason? FailedReason { get; set; }
    public string? Category { get; set; }
    public bool IsActive { get; set; } = true;
    public string ExternalId { get; set; } = "";
    public Dictionary<string, string> References { get; set; } = [];
    /// <summary>Agreed value for a full year (365 days); the generation calculation prorates it per period.</summary>
    public decimal? AnnualValue { get; set; }
}

/// <summary>
/// A node of the settings hierarchy: tenant level (all keys null) → trading partner → agreement
/// type → agreement sub-type. Every value null = inherit from the nearest ancestor; the tenant node
/// is complete.
/// </summary>
public class SettingsNodeEntity
{
    public Guid Id { get; set; }
    public Guid TenantKey { get; set; }
    public Guid? TradingPartnerId { get; set; }
    public AgreementType? AgreementType { get; set; }
    public AgreementSubTypeEntity? AgreementSubType { get; set; }
    public GenerationFrequency? Frequency { get; set; }
    public int? GracePeriod { get; set; }
    public GroupingLevel? GroupingLevel { get; set; }
    /// <summary>Custom calendar id, used when Frequency is UseCustomCalendar.</summary>
    public Guid? CustomCalendar { get; set; }
    public TaxEntity? SelectedTax { get; set; }
    public Dictionary<string, string>? ErpHeaderValues { get; set; }
    public bool? PreApprovalRequired { get; set; }
    /// <summary>Approval workflow id.</summary>
    public Guid? Workflow { get; set; }
    public bool? PostingRequired { get; set; }
    public GranularityLevel? GranularityLevel { get; set; }
    public string? DimensionGranularity { get; set; }
}

public class CustomCalendarEntity
{
    public Guid Id { get; set; }
    public Guid TenantKey { get; set; }
    public string Name { get; set; } = "";
    public DateOnly StartDate { get; set; }
    public List<CalendarPeriodEntity> Periods { get; set; } = [];
    public DateTimeOffset CreatedAt { get; set; }
    public string CreatedBy { get; set; } = "";
    public DateTimeOffset LastModifiedAt { get; set; }
    public string LastModifiedBy { get; set; } = "";

    /// <summary>End of the last period (the calendar's end date).</summary>
    [JsonIgnore]
    public DateOnly EndDate => Periods.Count == 0 ? StartDate : Periods.Max(p => p.EndDate);
}

public class CalendarPeriodEntity
{
    public string Label { get; set; } = "";
    public DateOnly EndDate { get; set; }
}

/// <summary>A named set of users that approves a step of an approval workflow.</summary>
public class WorkflowGroupEntity
{
    public Guid Id { get; set; }
    public Guid TenantKey { get; set; }
    public string Name { get; set; } = "";
    public List<Guid> Users { get; set; } = [];
}

/// <summary>
/// An approval workflow template; Steps[0] is the draft step. Claims and settlements copy it into
/// their WorkflowInstanceEntity when the settings hierarchy selects it.
/// </summary>
public class ApprovalWorkflowEntity
{
    public Guid Id { get; set; }
    public Guid TenantKey { get; set; }
    public string Name { get; set; } = "";
    public bool IsActive { get; set; } = true;
    public bool IsDefault { get; set; }
    public List<ApprovalWorkflowStepEntity> Steps { get; set; } = [];
}

/// <summary>A step is approved by its workflow group, or by lead collaborators when IsCollaboratorStep.</summary>
public class ApprovalWorkflowStepEntity
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    public Guid? WorkflowGroupId { get; set; }
    public bool IsCollaboratorStep { get; set; }
    public bool IsTradingPartnerStandingStep { get; set; }
}

/// <summary>
/// Grants its Users Read or Write access to trading partners (all, or the listed ones) and to
/// agreement categories (all, the listed names, and optionally uncategorized agreements), for
/// claims and/or settlements (null = applies).
/// </summary>
public class PermissionGroupEntity
{
    public Guid Id { get; set; }
    public Guid TenantKey { get; set; }
    public string Name { get; set; } = "";
    public bool HasAccessToAllTradingPartners { get; set; }
    public PermissionType PermissionType { get; set; }
    public List<Guid> TradingPartners { get; set; } = [];
    public List<Guid> Users { get; set; } = [];
    public List<string> Categories { get; set; } = [];
    public bool HasAccessToAllCategories { get; set; } = true;
    public bool? AppliesToClaims { get; set; }
    public bool? AppliesToSettlements { get; set; }
    public bool IncludeUncategorisedAgreements { get; set; } = true;
}

/// <summary>
/// A claim (IsSettlement false) or a settlement (IsSettlement true): same shape. Value is derived
/// from the agreement lines. DeletedOn set = soft-deleted.
/// </summary>
public class ClaimOrSettlementEntity
{
    public Guid Id { get; set; }
    public Guid TenantKey { get; set; }
    public bool IsSettlement { get; set; }
    public string Name { get; set; } = "";
    public Guid TradingPartnerId { get; set; }
    public DateOnly StartDate { get; set; }
    public DateOnly EndDate { get; set; }
    public ClaimStatus Status { get; set; }
    public string CurrencyCode { get; set; } = "";
    /// <summary>When it was (or, while Scheduled, will be) generated.</summary>
    public DateTimeOffset GenerationDate { get; set; }
    public DateOnly? DeletedOn { get; set; }
    public GenerationFrequency? Frequency { get; set; }
    public int? GracePeriod { get; set; }
    public Guid? CalendarId { get; set; }
    public List<ItemAgreementLineEntity> Agreements { get; set; } = [];
    public List<CommentEntity> Comments { get; set; } = [];
    public List<StoredFileEntity> Files { get; set; } = [];
    public List<AttachmentEntity> Attachments { get; set; } = [];
    public WorkflowInstanceEntity? Workflow { get; set; }
    /// <summary>Lead collaborators included on this item (chosen from the partner's leads).</summary>
    public List<Guid> CollaboratorIds { get; set; } = [];
    /// <summary>Users subscribed to this item's notifications.</summary>
    public List<Guid> SubscriberUserIds { get; set; } = [];

    /// <summary>Sum of line values plus adjustments; null while no line has a value.</summary>
    [JsonIgnore]
    public decimal? Value => Agreements.Any(a => a.Value.HasValue)
        ? Agreements.Sum(a => (a.Value ?? 0m) + a.AdjustmentValue)
        : null;
}

/// <summary>An agreement on a claim/settlement with the values that belong to this item only.</summary>
public class ItemAgreementLineEntity
{
    public string AgreementId { get; set; } = "";
    public decimal? Value { get; set; }
    public decimal AdjustmentValue { get; set; }
    public Dictionary<string, string> ErpColumnValues { get; set; } = [];
    public TaxEntity? SelectedTax { get; set; }
}

public class CommentEntity
{
    public Guid Id { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public Guid UserId { get; set; }
    public string UserName { get; set; } = "";
    public string CommentText { get; set; } = "";
    public CommentType CommentType { get; set; }
    public bool IsExternal { get; set; } = true;
}

/// <summary>A file a user uploaded to a claim/settlement (name unique per item).</summary>
public class StoredFileEntity
{
    public string Name { get; set; } = "";
    public bool Hidden { get; set; }
    public DateTimeOffset UploadedAt { get; set; }
    public Guid? UploadedBy { get; set; }
    public byte[] Content { get; set; } = [];
}

/// <summary>A generated attachment ("Evidence" from calculation, or "Upload"); GeneratedAt null = pending.</summary>
public class AttachmentEntity
{
    public string Name { get; set; } = "";
    public string BlobIdentifier { get; set; } = "";
    public string Type { get; set; } = "Evidence";
    public bool Hidden { get; set; }
    public DateTimeOffset RequestedAt { get; set; }
    public DateTimeOffset? GeneratedAt { get; set; }
    public byte[]? Content { get; set; }
}

/// <summary>
/// The approval workflow running on one claim/settlement: a copy of the template's steps with the
/// approvals recorded so far; CurrentStepId always names one of Steps.
/// </summary>
public class WorkflowInstanceEntity
{
    public Guid? ApprovalWorkflowId { get; set; }
    public string Name { get; set; } = "";
    public Guid CurrentStepId { get; set; }
    public List<WorkflowInstanceStepEntity> Steps { get; set; } = [];

    /// <summary>A copy of the template's steps, at the first (draft) step; null without steps.</summary>
    public static WorkflowInstanceEntity? Of(ApprovalWorkflowEntity? template)
        => template is not { Steps.Count: > 0 }
            ? null
            : new WorkflowInstanceEntity
            {
                ApprovalWorkflowId = template.Id,
                Name = template.Name,
                CurrentStepId = template.Steps[0].Id,
                Steps = template.Steps.Select(s => new WorkflowInstanceStepEntity
                {
                    Id = s.Id,
                    Name = s.Name,
                    WorkflowGroupId = s.WorkflowGroupId,
                    IsCollaboratorStep = s.IsCollaboratorStep,
                    IsTradingPartnerStandingStep = s.IsTradingPartnerStandingStep,
                }).ToList(),
            };
}

public class WorkflowInstanceStepEntity
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    public Guid? WorkflowGroupId { get; set; }
    public bool IsCollaboratorStep { get; set; }
    public bool IsTradingPartnerStandingStep { get; set; }
    public bool WasAddedUsingClaimsCalculatedUpdater { get; set; }
    /// <summary>Users who approved this step.</summary>
    public List<Guid> Approvers { get; set; } = [];
}

/// <summary>
/// A payment received from a trading partner, for claims (IsSettlement false) or settlements.
/// Reference is unique per tenant. Status is derived from the allocations.
/// </summary>
public class PaymentEntity
{
    public Guid Id { get; set; }
    public Guid TenantKey { get; set; }
    public bool IsSettlement { get; set; }
    public string Reference { get; set; } = "";
    public Guid TradingPartnerId { get; set; }
    public decimal Value { get; set; }
    public DateOnly DateReceived { get; set; }
    public string CurrencyCode { get; set; } = "";
    public bool? CreatedViaApi { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public Guid? CreatedBy { get; set; }
    public List<PaymentAllocationEntity> Allocations { get; set; } = [];

    [JsonIgnore]
    public decimal AllocatedValue => Allocations.Sum(a => a.Value);

    [JsonIgnore]
    public PaymentStatus Status => AllocatedValue <= 0m
        ? PaymentStatus.Unallocated
        : AllocatedValue < Value ? PaymentStatus.PartiallyAllocated : PaymentStatus.Allocated;
}

public class PaymentAllocationEntity
{
    public Guid ClaimOrSettlementId { get; set; }
    public decimal Value { get; set; }
    public DateTimeOffset AllocatedAt { get; set; }
}

/// <summary>A notification for one user; shown over SignalR and by api/notifications until dismissed.</summary>
public class NotificationEntity
{
    public Guid Key { get; set; }
    public Guid UserKey { get; set; }
    public DateTimeOffset Created { get; set; }
    public DateTimeOffset? Completed { get; set; }
    public NotificationType Type { get; set; }
    public string Text { get; set; } = "";
    public string? Url { get; set; }
    public string? Markdown { get; set; }
    public string ClientId { get; set; } = "";
    public string ClientName { get; set; } = "";
    public bool BroadcastToAll { get; set; }
    public bool Dismissed { get; set; }
}

/// <summary>
/// One activity-log line. JsonPayload is the event's metadata as a JSON object string (keys the
/// activity tiles read: partnerId, nameTemplate, claimsCreated, count, oldStatus, newStatus, …).
/// UrlData is the activity listing's click-through (query string or calendar id).
/// </summary>
public class ActivityEntryEntity
{
    public Guid Id { get; set; }
    public Guid TenantKey { get; set; }
    public Guid? UserKey { get; set; }
    public string? UserName { get; set; }
    public ActivityLogEvent Event { get; set; }
    public DateTimeOffset Timestamp { get; set; }
    public string JsonPayload { get; set; } = "{}";
    public Guid? ClaimOrSettlementId { get; set; }
    public string? ClaimOrSettlementName { get; set; }
    public string? UrlData { get; set; }
}

/// <summary>A "set this category on these agreements" job (applied at once in the stand-in).</summary>
public class BulkActionEntity
{
    public Guid Id { get; set; }
    public Guid TenantKey { get; set; }
    public string Category { get; set; } = "";
    public List<string> AgreementIds { get; set; } = [];
    public bool HasErrored { get; set; }
    public bool Completed { get; set; }
    public DateTimeOffset RequestedAt { get; set; }
    public Guid? RequestedBy { get; set; }
}

/// <summary>
/// An ERP file request: for one claim/settlement (SingleClaimErpDownload) or for a listing's
/// filter (ListingErpDownload). FileName/Content are set once generated.
/// </summary>
public class DownloadRequestEntity
{
    public Guid Id { get; set; }
    public Guid TenantKey { get; set; }
    public DownloadType Type { get; set; }
    public bool IsSettlements { get; set; }
    public Guid? ClaimOrSettlementId { get; set; }
    public List<Guid> ItemIds { get; set; } = [];
    public bool HasErrored { get; set; }
    public string? FileName { get; set; }
    public byte[]? Content { get; set; }
    public DateTimeOffset RequestedAt { get; set; }
    public Guid? RequestedBy { get; set; }
}
