/*
 * MediatR command that allocates one payment to one settlement, identified by their ids, and
 * exposes its API route template.
 */
using MediatR;

namespace ClaimsManagement.Shared.Features.Payments.PaymentsListing.Settlements.SettlementPaymentAllocation;

public record AllocatePaymentToSettlementRequest(Guid PaymentId, Guid SettlementId) : IRequest<Result>
{
    public const string RouteTemplate = "api/payments/allocate-payment-to-settlement";
}
