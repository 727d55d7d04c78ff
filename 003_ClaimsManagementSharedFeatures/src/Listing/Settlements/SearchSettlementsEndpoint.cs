/*
 * Describes a settlement search. Optional filters travel in the request record, and results come
 * back as an array of nested Claim records inside a Result. The validator rejects a date range
 * whose end falls before its start, but only when both dates are set.
 */
using ClaimsManagement.Shared.Features.Shared;

namespace ClaimsManagement.Shared.Features.Listing.Settlements
{
    public record SearchSettlementsRequest : IRequest<Result<SearchSettlementsRequest.Claim[]>>
    {
        public const string RouteTemplate = "api/settlements-advanced-search";

        public string? SearchString { get; set; }
        /// <summary>
        /// Starts as an empty list rather than null, so callers can add partner IDs without
        /// creating the list first.
        /// </summary>
        public List<Guid> PartnerIds { get; set; } = new();
        public DateOnly? StartDate { get; set; }
        public DateOnly? EndDate { get; set; }
        public ClaimStatus[]? Statuses { get; set; }
        public string? CurrencyCode { get; set; }
        public Guid? PaymentId { get; set; }

        public record ClaimAgreement(string Name, AgreementType Type);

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
    }

    public class SearchSettlementsRequestValidator : AbstractValidator<SearchSettlementsRequest>
    {
        private const string EndDateMustBeAfterStartDate = 
            "The end date of the settlement must be after the start date";

        public SearchSettlementsRequestValidator()
        {
            // Equal dates pass because the rule is greater-than-or-equal, so a one-day range is
            // accepted. The check is skipped when either date is missing, so an open-ended range
            // also passes.
            RuleFor(x => x.EndDate)
                .GreaterThanOrEqualTo(x => x.StartDate)
                .When(x => x.StartDate != null && x.EndDate != null)
                .WithMessage(EndDateMustBeAfterStartDate);
        }
    }
}
