/*
 * Holds the input for a new settlement payment and its FluentValidation rules, with each error
 * message taken from the payment language resources.
 */
using FluentValidation;
using PaymentMessages = ClaimsManagement.Languages.Features.Payments.Payments;

namespace ClaimsManagement.Shared.Features.Payments.PaymentsListing.Settlements.CreatePayment;

public class NewSettlementPayment
{
    public string PaymentReference { get; set; }
    public Guid TradingPartnerId { get; set; }
    public decimal Value { get; set; }
    public DateOnly DateReceived { get; set; }
    public string CurrencyCode { get; set; }
    public Guid[] AllocatedSettlementIds { get; set; }

    public class NewSettlementPaymentValidator : AbstractValidator<NewSettlementPayment>
    {
        public NewSettlementPaymentValidator()
        {
            // GreaterThan(0) rejects zero and negative amounts, so 0 or -5 fail and 0.01 passes.
            RuleFor(x => x.Value)
                .GreaterThan(0)
                .WithMessage(PaymentMessages.ValueCantBeZero);

            // NotEmpty on a Guid fails for Guid.Empty, which is the default of an unset Guid.
            RuleFor(x => x.TradingPartnerId)
                .NotEmpty()
                .WithMessage(PaymentMessages.TradingPartnerIsEmpty);
            
            RuleFor(x => x.PaymentReference)
                .NotEmpty()
                .WithMessage(PaymentMessages.PaymentReferenceIsEmpty);
        }
    }
}
