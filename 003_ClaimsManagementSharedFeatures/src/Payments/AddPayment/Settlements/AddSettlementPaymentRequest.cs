using FluentValidation;
using MediatR;

namespace ClaimsManagement.Shared.Features.Payments.AddPayment.Settlements;

/// <summary>
/// Request to add a new settlement payment
/// </summary>
/// <param name="Payment">The payment</param>
public record AddSettlementPaymentRequest
    (Shared.Payment Payment) : IRequest<Result<Guid, string>>
{
    /// <summary>
    /// The route for this request
    /// </summary>
    public const string RouteTemplate = "api/payments/add-settlement-payment";
}

/// <summary>
/// Validator for the add settlement payment request
/// </summary>
public class AddSettlementPaymentRequestValidator : AbstractValidator<AddSettlementPaymentRequest>
{
    /// <summary>
    /// Constructor
    /// </summary>
    public AddSettlementPaymentRequestValidator()
    {
        // The payment's own validator does all the checking, so settlement payments follow the
        // same rules as claim payments. A null payment skips this child validator rather than
        // failing it.
        RuleFor(x => x.Payment).SetValidator(new Shared.Payment.PaymentValidator());
    }
}
