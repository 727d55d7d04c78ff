/*
 * Describes a received payment and validates it with FluentValidation. Value must be above zero,
 * TradingPartnerId must not be Guid.Empty, and PaymentReference must not be null, empty or
 * whitespace. DateReceived and CurrencyCode have no rules.
 */
using ClaimsManagement.Languages.Features.Payments;
using FluentValidation;

namespace ClaimsManagement.Shared.Features.Payments.Shared;

public class Payment
{
    public string PaymentReference { get; set; }
    public Guid TradingPartnerId { get; set; }
    public decimal Value { get; set; }
    public DateOnly DateReceived { get; set; }
    public string CurrencyCode { get; set; }

    public class PaymentValidator : AbstractValidator<Payment>
    {
        public PaymentValidator()
        {
            // GreaterThan(0) is strict, so 0 and -5 both fail with this same message.
            RuleFor(x => x.Value)
                .GreaterThan(0)
                .WithMessage(Languages.Features.Payments.Payments.ValueCantBeZero);

            RuleFor(x => x.TradingPartnerId)
                .NotEmpty()
                .WithMessage(Languages.Features.Payments.Payments.TradingPartnerIsEmpty);

            RuleFor(x => x.PaymentReference)
                .NotEmpty()
                .WithMessage(Languages.Features.Payments.Payments.PaymentReferenceIsEmpty);
        }
    }
}
