/*
 * Defines the advanced claim search: optional filters sent as one MediatR request that returns an
 * array of claim summaries, each with its agreement names and types. A FluentValidation validator
 * checks the date range.
 */
using ClaimsManagement.Shared.Features.Shared;
using FluentValidation;
using MediatR;

// ReSharper disable once CheckNamespace
namespace ClaimsManagement.Shared.Features.Listing.Claims
{
    public record SearchClaimsRequest : IRequest<Result<SearchClaimsRequest.Claim[]>>
    {
        public const string RouteTemplate = "api/advanced-search";

        public string? SearchString { get; set; }

        /// <summary>
        /// Starts as an empty list, so callers can add partner ids without a null check.
        /// </summary>
        public List<Guid> PartnerIds { get; set; } = [];

        public DateOnly? StartDate { get; set; }

        public DateOnly? EndDate { get; set; }

        /// <summary>
        /// Nullable, so the request can leave the status filter unset rather than send an empty
        /// array.
        /// </summary>
        public ClaimStatus[]? Statuses { get; set; }

        public string? CurrencyCode { get; set; }
        
        public Guid? PaymentId { get; set; }

        /// <summary>
        /// One search result row. Each row carries its own currency code and settlement flag.
        /// </summary>
        public record Claim(
            Guid Id,
            string Name,
            ClaimStatus Status,
            string Partner,
            DateOnly StartDate,
            DateOnly EndDate,
            decimal Value,
            DateTimeOffset GenerationDate,
            ClaimAgreement[] ClaimAgreements,
            string CurrencyCode,
            bool IsSettlement);

        public record ClaimAgreement(string Name, AgreementType Type);
    }

    public class SearchClaimsRequestValidator : AbstractValidator<SearchClaimsRequest>
    {
        public SearchClaimsRequestValidator()
        {
            // The rule is skipped when StartDate is null. A start date with no end date also
            // passes, because FluentValidation comparison rules accept a null value. Equal start
            // and end dates pass too, since the check is greater-than-or-equal.
            RuleFor(x => x.EndDate).GreaterThanOrEqualTo(x => x.StartDate)
                .When(x => x.StartDate != null)
                .WithMessage(EndDateMustBeAfterStartDate);
        }

        private const string EndDateMustBeAfterStartDate = "The end date of the claim must be after the start date";
    }
}
