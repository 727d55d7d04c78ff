/*
 * MediatR request that carries listing filter values (search text, partner ids, date range,
 * statuses, currency, settlements flag) and returns a Guid result.
 */
using ClaimsManagement.Shared.Features.Shared;
using MediatR;

namespace ClaimsManagement.Shared.Features.Listing;

public record GenerateErpDownloadRequestFromListingRequest
    : IRequest<Result<Guid>>
{

    public string? SearchString { get; set; } = null;
    /// <summary>
    /// The collections start empty rather than null, so an unset request still holds usable lists.
    /// </summary>
    public List<Guid> PartnerIds { get; set; } = [];
    public DateOnly? StartDate { get; set; } = null;
    public DateOnly? EndDate { get; set; } = null;
    public ClaimStatus[] Statuses { get; set; } = [];

    public string? CurrencyCode { get; set; }

    public bool IsSettlements { get; set; }
    public const string RouteTemplate = @"api/generate-erp-download-request-from-listing";
}
