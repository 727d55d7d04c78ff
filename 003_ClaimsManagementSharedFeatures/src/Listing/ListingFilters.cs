/*
 * Mutable holder for the listing filter values, filled through its primary constructor and copied
 * into settable properties.
 */
using ClaimsManagement.Shared.Features.Shared;

namespace ClaimsManagement.Shared.Features.Listing;

public class ListingFilters(
        string? searchString,
        List<Guid> partnerIds,
        DateOnly? startDate,
        DateOnly? endDate,
        ClaimStatus[] statuses,
        string? currencyCode,
        bool isSettlements
    )
{
    public string? SearchString { get; set; } = searchString;
    /// <summary>
    /// This stores the caller's list reference without copying it, so later changes to the passed
    /// list also show here; the same holds for the statuses array.
    /// </summary>
    public List<Guid> PartnerIds { get; set; } = partnerIds;
    public DateOnly? StartDate { get; set; } = startDate;
    public DateOnly? EndDate { get; set; } = endDate;
    public ClaimStatus[] Statuses { get; set; } = statuses;

    public string? CurrencyCode { get; set; } = currencyCode;
    public bool IsSettlements { get; set; } = isSettlements;
}
