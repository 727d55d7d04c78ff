/*
 * MediatR query for the settlements that can be allocated to a new payment, filtered by trading
 * partner and currency code.
 */
using MediatR;

namespace ClaimsManagement.Shared.Features.Payments.PaymentsListing.Settlements.CreatePayment;

public record GetAllocatableSettlementsForNewPaymentRequest(Guid TradingPartnerId, string CurrencyCode)
    : IRequest<Result<SettlementForPaymentAllocation[]>>
{
    public const string RouteTemplate = "api/payments/get-allocatable-settlements-for-new-payment";
}
