/*
 * Describes a claim payment search with optional text, trading partner ids, a date range and a
 * status, returning an array of payment rows that each list their linked claims. The validator
 * checks only the order of the two dates.
 */
using FluentValidation;
using MediatR;
using ClaimsManagement.Shared.Features.Shared;

namespace ClaimsManagement.Shared.Features.Payments.PaymentsListing.Claims;

public record SearchClaimsPaymentsRequest : IRequest<Result<SearchClaimsPaymentsRequest.Payment[]>>
{
    public const string RouteTemplate = "api/search-claims-payments";

    public string? SearchString { get; set; }

    /// <summary>
    /// Starts empty rather than null, so callers can add ids at once.
    /// </summary>
    public List<Guid> PartnerIds { get; set; } = [];

    public DateOnly? StartDate { get; set; }

    public DateOnly? EndDate { get; set; }

    public PaymentStatus? Status { get; set; }

    public record Payment(
        Guid Id,
        string Reference,
        string TradingPartnerName,
        decimal PaymentAmount,
        DateOnly Date,
        List<Claim> Claims,
        PaymentStatus PaymentStatus,
        string CurrencySymbol,
        bool? CreatedViaApi);

    public record Claim(
        Guid Id, 
        string Name);
}

public class SearchClaimsPaymentsRequestValidator : AbstractValidator<SearchClaimsPaymentsRequest>
{
    private const string EndDateMustBeAfterStartDate = "The end date of the payment must be after the start date";
    
    public SearchClaimsPaymentsRequestValidator()
    {
        // The check is skipped when StartDate is null. Equal dates pass, so a start and end on the
        // same day are accepted.
        RuleFor(x => x.EndDate)
            .GreaterThanOrEqualTo(x => x.StartDate).When(x => x.StartDate != null)
            .WithMessage(EndDateMustBeAfterStartDate);
    }
}
