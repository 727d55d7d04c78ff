/*
 * Defines the MediatR request that creates a settlement payment, returning a Result of a Guid or a
 * string, and a validator that applies the nested NewSettlementPayment rules to the payload.
 */
using FluentValidation;
using MediatR;

namespace ClaimsManagement.Shared.Features.Payments.PaymentsListing.Settlements.CreatePayment;

public record CreateSettlementPaymentRequest(NewSettlementPayment Payment)
    : IRequest<Result<Guid, string>>
{
    public const string RouteTemplate = "api/payments/create-settlement-payment";
}

public class CreateSettlementPaymentRequestValidator : AbstractValidator<CreateSettlementPaymentRequest>
{
    public CreateSettlementPaymentRequestValidator()
    {
        RuleFor(x => x.Payment).SetValidator(new NewSettlementPayment.NewSettlementPaymentValidator());
    }
}
