/*
 * Holds one claim or settlement as a single immutable record for display. It bundles the dates,
 * status, trading partner, activity, comments, files, workflow, agreements and tenant settings,
 * while payments and tenant tax values sit in their own small types.
 */
using ClaimsManagement.Shared.Features.Permissions;
using ClaimsManagement.Shared.Features.Shared;

namespace ClaimsManagement.Shared.Features.Manage.Shared;

/// <summary>
/// The trailing parameters are optional; leaving them out keeps Payments and CurrencySymbol null
/// and gives Read permission.
/// </summary>
public record MappedClaimOrSettlement(
	Guid Id,
	string Name,
	Guid TradingPartnerId,
	string TradingPartnerName,
	DateOnly StartDate,
	DateOnly EndDate,
	ClaimStatus Status,
	decimal? Value,
	DateOnly? DeletedOn,
	Activity.Activity[] Activities,
	List<Comment> Comments,
	bool IsSubscribed,
	DateTimeOffset GenerationDate,
	List<File> Files,
	List<Attachment> Attachments,
	WorkflowModel Workflow,
	List<Agreement> Agreements,
	TenantDetails TenantDetails,
	List<Guid> CollaboratorIds,
	List<Payment>? Payments = null,
	string? CurrencySymbol = null,
	PermissionType UserPermissionType = PermissionType.Read);

public class Payment
{
	public Payment(Guid id, decimal value, string reference, DateOnly date)
	{
		Id = id;
		Value = value;
		Reference = reference;
		Date = date;
	}

	public Guid Id { get; set; }
	public decimal Value { get; set; }
	public string Reference { get; set; }
	public DateOnly Date { get; set; }
}

public record TenantDetails(
	List<string> AdditionalErpOutputColumns,
	Dictionary<string, decimal> TaxValues,
	string DefaultCurrencyCode);
