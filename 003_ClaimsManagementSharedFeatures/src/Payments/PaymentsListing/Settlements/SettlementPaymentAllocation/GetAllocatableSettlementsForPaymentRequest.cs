/*
 * MediatR query for the settlements that can be allocated to an existing payment, identified by
 * its id, and returned as records of the nested type.
 */
using MediatR;

namespace ClaimsManagement.Shared.Features.Payments.PaymentsListing.Settlements.SettlementPaymentAllocation;

public record GetAllocatableSettlementsForPaymentRequest(Guid PaymentId) : IRequest<Result<GetAllocatableSettlementsForPaymentRequest.SettlementForPaymentAllocation[]>>
{
    public const string RouteTemplate = "api/payments/get-allocatable-settlements-for-payment";
    
    public record SettlementForPaymentAllocation(Guid Id, string Name, decimal? Value, DateOnly StartDate, DateOnly EndDate);
}
