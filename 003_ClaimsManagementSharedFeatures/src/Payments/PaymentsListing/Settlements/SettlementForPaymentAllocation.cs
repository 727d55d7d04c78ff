/*
 * Positional record for a settlement, with an optional value and a start-to-end date span.
 */
namespace ClaimsManagement.Shared.Features.Payments.PaymentsListing.Settlements;

public record SettlementForPaymentAllocation(Guid Id, string Name, decimal? Value, DateOnly StartDate, DateOnly EndDate);
