/*
 * Defines a MediatR query for listing settlement payments, filtered by free text, trading partner
 * ids, a date range and a payment status. It returns an array of payment rows, and each row
 * carries the settlements linked to it. A FluentValidation validator sits alongside the request
 * and checks the date range.
 */
using System.Collections.Generic;
using ClaimsManagement.Shared.Features.Shared;
using FluentValidation;
using MediatR;

namespace ClaimsManagement.Shared.Features.Payments.PaymentsListing.Settlements;

public record SearchSettlementsPaymentsRequest : IRequest<Result<SearchSettlementsPaymentsRequest.Payment[]>>
{
    public const string RouteTemplate = "api/settlements-payments";

    public string? SearchString { get; set; }
    /// <summary>
    /// Starts as an empty list, so callers can add ids without first checking for null.
    /// </summary>
    public List<Guid> PartnerIds { get; set; } = new();

    public DateOnly? StartDate { get; set; }
    public DateOnly? EndDate { get; set; }
    public PaymentStatus? Status { get; set; }

    public record Payment(
        Guid Id,
        string Reference,
        string TradingPartnerName,
        decimal PaymentAmount,
        DateOnly Date,
        List<Settlement> Settlements,
        PaymentStatus PaymentStatus,
        string CurrencySymbol,
        bool? CreatedViaApi);

    public record Settlement(Guid Id, string Name);
}

public class SearchSettlementsPaymentsRequestValidator : AbstractValidator<SearchSettlementsPaymentsRequest>
{
    private const string EndDateMustBeAfterStartDate = "The end date of the payment must be after the start date";

    public SearchSettlementsPaymentsRequestValidator()
    {
        // This rule runs only when a start date is set. The comparison is inclusive, so an end
        // date equal to the start date passes.
        RuleFor(x => x.EndDate)
            .GreaterThanOrEqualTo(x => x.StartDate)
            .When(x => x.StartDate.HasValue)
            .WithMessage(EndDateMustBeAfterStartDate);
    }
}
