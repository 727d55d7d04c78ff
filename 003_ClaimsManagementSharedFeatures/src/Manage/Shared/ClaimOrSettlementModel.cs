/*
 * ClaimOrSettlementModel gathers a claim or settlement's header data with its comments, files,
 * attachments, agreements, payments, workflow and currency symbol. The parameterless constructor
 * gives four of the collections empty lists. The full constructor stores whatever the caller
 * passes. The model has no behaviour of its own, so any rules about status, dates or deletion live
 * in the code that fills and reads it.
 */
using ClaimsManagement.Shared.Features.Shared;

namespace ClaimsManagement.Shared.Features.Manage.Shared;

public class ClaimOrSettlementModel
{
    /// <summary>
    /// Payments and Workflow are not set here and stay null, unlike the four lists created below.
    /// </summary>
    public ClaimOrSettlementModel()
    {
        Comments = new List<Comment>();
        Files = new List<File>();
        Attachments = new List<Attachment>();
        Agreements = new List<Agreement>();
    }

    /// <summary>
    /// The lists are stored as the same instances the caller passed, not copied, and are not
    /// checked for null, so a later change to a passed list shows up in this model.
    /// </summary>
    public ClaimOrSettlementModel(Guid id, string name, Guid tenantId, Guid tradingPartnerId, string tradingPartnerName, 
        DateOnly startDate, DateOnly endDate, ClaimStatus status, decimal? value, DateOnly? deletedOn, List<Comment> comments, bool isSubscribed,
        DateTimeOffset generationDate, List<File> files, List<Attachment> attachments, WorkflowModel workflow, List<Agreement> agreements, List<Payment> payments, string currencySymbol)
    {
        Id = id;
        Name = name;
        TenantId = tenantId;
        TradingPartnerName = tradingPartnerName;
        StartDate = startDate;
        EndDate = endDate;
        Status = status;
        Value = value;
        DeletedOn = deletedOn;
        TradingPartnerId = tradingPartnerId;
        Comments = comments;
        IsSubscribed = isSubscribed;
        GenerationDate = generationDate;
        Files = files;
        Attachments = attachments;
        Workflow = workflow;
        Agreements = agreements;
        CurrencySymbol = currencySymbol;
        Payments = payments;
    }

    public Guid Id { get; set; }
    public string Name { get; set; }
    public Guid TenantId { get; set; }
    public Guid TradingPartnerId { get; set; }
    public string TradingPartnerName { get; set; }
    public DateOnly StartDate { get; set; }
    public DateOnly EndDate { get; set; }
    public ClaimStatus Status { get; set; }
    public decimal? Value { get; set; }
    public DateOnly? DeletedOn { get; set; }
    public List<Comment> Comments { get; set; }
    public bool IsSubscribed { get; set; }
    public DateTimeOffset GenerationDate { get; set; }
    /// <summary>
    /// File resolves to the File class in this namespace, which takes precedence over any imported
    /// File type such as System.IO.File.
    /// </summary>
    public List<File> Files { get; set; } 
    public List<Attachment> Attachments { get; set; } 
    public WorkflowModel Workflow { get; set; }
    public  List<Agreement> Agreements { get; set; }
    public List<Payment> Payments { get; set; } 
    public string CurrencySymbol { get; set; }
}
