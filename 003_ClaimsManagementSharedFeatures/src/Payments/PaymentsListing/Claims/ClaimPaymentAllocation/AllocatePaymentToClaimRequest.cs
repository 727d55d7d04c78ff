using MediatR;

namespace ClaimsManagement.Shared.Features.Payments.PaymentsListing.Claims.ClaimPaymentAllocation;

/// <summary>
/// Request to allocate the specified payment directly to the specified claim
/// </summary>
public record AllocatePaymentToClaimRequest
    (Guid PaymentId, Guid ClaimId) : IRequest<Result>
{
    /// <summary>
    /// The route for this request
    /// </summary>
    public const string RouteTemplate = "api/payments/allocate-payment-to-claim";
}
