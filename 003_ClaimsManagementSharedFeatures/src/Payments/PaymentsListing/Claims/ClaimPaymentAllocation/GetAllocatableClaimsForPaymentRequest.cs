using MediatR;

namespace ClaimsManagement.Shared.Features.Payments.PaymentsListing.Claims.ClaimPaymentAllocation;

/// <summary>
/// Request to get allocatable claims for a payment
/// </summary>
public record GetAllocatableClaimsForPaymentRequest
    (Guid PaymentId) : IRequest<Result<ClaimForPaymentAllocation[]>>
{
    /// <summary>
    /// The route for this request
    /// </summary>
    public const string RouteTemplate = "api/payments/get-allocatable-claims-for-payment";
}
