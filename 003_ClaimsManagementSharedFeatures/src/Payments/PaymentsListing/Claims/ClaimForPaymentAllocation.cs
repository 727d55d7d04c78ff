/*
 * Carries a claim's id, name, optional value and date range for payment allocation.
 */
namespace ClaimsManagement.Shared.Features.Payments.PaymentsListing.Claims;

public record ClaimForPaymentAllocation(Guid Id, string Name, decimal? Value, DateOnly StartDate, DateOnly EndDate);
