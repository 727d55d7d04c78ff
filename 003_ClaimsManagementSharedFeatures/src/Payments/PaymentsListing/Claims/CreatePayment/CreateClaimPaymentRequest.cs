/*
 * Defines the MediatR request that carries one new claim payment and gets back a Guid or a string
 * error, with a validator that hands all payment checks to the nested one.
 */
using ClaimsManagement.Languages.Features.Payments;
using FluentValidation;
using MediatR;

namespace ClaimsManagement.Shared.Features.Payments.PaymentsListing.Claims.CreatePayment;

public record CreateClaimPaymentRequest(
    NewClaimPayment Payment) : IRequest<Result<Guid, string>>
{
    public const string RouteTemplate = "api/payments/create-claim-payment";
}


public class CreateClaimPaymentRequestValidator : AbstractValidator<CreateClaimPaymentRequest>
{
    public CreateClaimPaymentRequestValidator()
    {
        // Every payment rule lives in NewClaimPaymentValidator, so rules added there also apply to
        // this request.
        RuleFor(x => x.Payment).SetValidator(new NewClaimPayment.NewClaimPaymentValidator());
    }
}
