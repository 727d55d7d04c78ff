using FluentValidation;
using MediatR;

namespace ClaimsManagement.Shared.Features.Payments.AddPayment.Claims;

/// <summary>
/// Request to add a new claim payment
/// </summary>
/// <param name="Payment">The payment</param>
public record AddClaimPaymentRequest
    (Shared.Payment Payment) : IRequest<Result<Guid, string>>
{
    /// <summary>
    /// The route for this request
    /// </summary>
    public const string RouteTemplate = "api/payments/add-claim-payment";
}

/// <summary>
/// Validator for the add claim payment request
/// </summary>
public class AddClaimPaymentRequestValidator : AbstractValidator<AddClaimPaymentRequest>
{
    /// <summary>
    /// Constructor
    /// </summary>
    public AddClaimPaymentRequestValidator()
    {
        // Delegates to the shared payment validator, so a change there also changes what a claim
        // payment accepts. A null payment is not checked by the child validator.
        RuleFor(x => x.Payment).SetValidator(new Shared.Payment.PaymentValidator());
    }
}
