/*
 * Checks that four payment-creation validators report the same three messages in the same order
 * for an unfilled or bad payment. These are adding to a claim, adding to a settlement, and
 * creating a claim or a settlement payment. It also checks that both payment search validators
 * give exactly one error for a reversed date range. The Errors helper flattens a FluentValidation
 * result into its messages in reported order, so Assert.Equal tests content and rule order
 * together.
 */
using ClaimsManagement.Shared.Features.Payments.AddPayment.Claims;
using ClaimsManagement.Shared.Features.Payments.AddPayment.Settlements;
using ClaimsManagement.Shared.Features.Payments.PaymentsListing.Claims;
using ClaimsManagement.Shared.Features.Payments.PaymentsListing.Claims.CreatePayment;
using ClaimsManagement.Shared.Features.Payments.PaymentsListing.Settlements;
using ClaimsManagement.Shared.Features.Payments.PaymentsListing.Settlements.CreatePayment;
using FluentValidation;
using Payment = ClaimsManagement.Shared.Features.Payments.Shared.Payment;
using PaymentMessages = ClaimsManagement.Languages.Features.Payments.Payments;

namespace ClaimsManagement.Tests.Shared;

public class PaymentValidatorsTests
{
    /// <summary>
    /// The order is significant: value, then trading partner, then reference, because the
    /// comparison is done by position.
    /// </summary>
    private static readonly string[] PaymentErrors =
        [PaymentMessages.ValueCantBeZero, PaymentMessages.TradingPartnerIsEmpty, PaymentMessages.PaymentReferenceIsEmpty];

    [Fact]
    public void Payment_requests_refuse_a_non_positive_value_no_partner_and_a_blank_reference()
    {
        // A value of -1 falls under the ValueCantBeZero message, so the value rule refuses
        // negatives as well as zero. A reference of one space counts as blank.
        Assert.Equal(PaymentErrors, Errors(new AddClaimPaymentRequestValidator(), new AddClaimPaymentRequest(new Payment { Value = -1m, PaymentReference = " " })));
        // The other three requests use unfilled payment objects and must fail every rule, with the
        // same messages as the explicit bad values above.
        Assert.Equal(PaymentErrors, Errors(new AddSettlementPaymentRequestValidator(), new AddSettlementPaymentRequest(new Payment())));
        Assert.Equal(PaymentErrors, Errors(new CreateClaimPaymentRequestValidator(), new CreateClaimPaymentRequest(new NewClaimPayment())));
        Assert.Equal(PaymentErrors, Errors(new CreateSettlementPaymentRequestValidator(), new CreateSettlementPaymentRequest(new NewSettlementPayment())));
    }

    [Fact]
    public void Payment_searches_refuse_an_end_date_before_the_start_date()
    {
        var start = new DateOnly(2026, 3, 1);
        var end = start.AddDays(-1);

        // Only the count is checked, not which message or property, so any single error satisfies
        // these asserts.
        Assert.Single(Errors(new SearchClaimsPaymentsRequestValidator(), new SearchClaimsPaymentsRequest { StartDate = start, EndDate = end }));
        Assert.Single(Errors(new SearchSettlementsPaymentsRequestValidator(), new SearchSettlementsPaymentsRequest { StartDate = start, EndDate = end }));
    }

    /// <summary>
    /// Keeps the messages in the order the validator reported them, which the array comparisons
    /// depend on.
    /// </summary>
    private static string[] Errors<T>(IValidator<T> validator, T request)
        => validator.Validate(request).Errors.Select(e => e.ErrorMessage).ToArray();
}
