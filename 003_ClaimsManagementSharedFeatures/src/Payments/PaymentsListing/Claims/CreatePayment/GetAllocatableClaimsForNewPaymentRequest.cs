/*
 * MediatR request for the claims that may be allocated to a new payment, chosen by trading partner
 * and currency code.
 */
using FluentValidation;
using MediatR;

namespace ClaimsManagement.Shared.Features.Payments.PaymentsListing.Claims.CreatePayment;

public record GetAllocatableClaimsForNewPaymentRequest(
    Guid TradingPartnerId,
    string CurrencyCode): IRequest<Result<ClaimForPaymentAllocation[]>>
{
    public const string RouteTemplate = "api/payments/get-allocatable-claims-for-new-payment";
}
