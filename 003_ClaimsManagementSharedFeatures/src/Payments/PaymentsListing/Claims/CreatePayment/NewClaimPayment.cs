/*
 * Holds the fields for a new claim payment, including the claim ids it is allocated to, plus a
 * validator requiring a positive value, a trading partner id and a payment reference.
 */
using ClaimsManagement.Languages.Features.Payments;
using FluentValidation;

namespace ClaimsManagement.Shared.Features.Payments.PaymentsListing.Claims.CreatePayment;

public class NewClaimPayment
{
    public string PaymentReference { get; set; } = null!;
    public Guid TradingPartnerId { get; set; }
    public decimal Value { get; set; }
    public DateOnly DateReceived { get; set; }
    public string CurrencyCode { get; set; } = null!;
    /// <summary>
    /// null! only quiets nullable warnings; the array stays null until a caller sets it.
    /// </summary>
    public Guid[] AllocatedClaimIds { get; set; } = null!;

    public class NewClaimPaymentValidator : AbstractValidator<NewClaimPayment>
    {
        public NewClaimPaymentValidator()
        {
            // Rejects zero and any negative amount, so -5.00 fails just as 0 does.
            RuleFor(x => x.Value).GreaterThan(decimal.Zero).WithMessage(ClaimsManagement.Languages.Features.Payments.Payments.ValueCantBeZero);
            RuleFor(x => x.TradingPartnerId).NotEmpty().WithMessage(ClaimsManagement.Languages.Features.Payments.Payments.TradingPartnerIsEmpty);
            // Fails for null, an empty string or one made only of whitespace.
            RuleFor(x => x.PaymentReference).NotEmpty().WithMessage(ClaimsManagement.Languages.Features.Payments.Payments.PaymentReferenceIsEmpty);
        }
    }
}
