/*
 * Mutable property bag holding the identifiers, agreement type and claim end date for one
 * calculation.
 */
using ClaimsManagement.Shared.Features.Shared;

namespace ClaimsManagement.Shared.Features.Generate.Shared;

public class CalculationRequest
{
    public string AgreementId { get; set; } = string.Empty;
    public string EvidenceFileName { get; set; } = string.Empty;
    /// <summary>
    /// Operation starts as null despite its non-nullable type, so callers must set it before it is
    /// read.
    /// </summary>
    public string Operation { get; set; } = default!;
    public Guid ClaimId { get; set; }
    public Guid TenantId { get; set; }
    public Guid ChannelId { get; set; }
    public AgreementType AgreementType { get; set; }
    public DateOnly ClaimEndDate { get; set; }
}
