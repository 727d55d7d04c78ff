/*
 * Holds the inputs for a claim generation run, along with the FluentValidation rules for them. The
 * optional agreement ids, dates and calendar id default to null. Cross-field rules link the
 * one-off end date and the calendar id to the chosen frequency and the earliest start date.
 * GenerateClaimsRequest reuses the nested validator for its Criteria.
 */
namespace ClaimsManagement.Shared.Features.Generate.GenerateClaim;

using ClaimsManagement.Languages.General;
using ClaimsManagement.Shared.Features.Shared;
using FluentValidation;
using GenerateClaim = ClaimsManagement.Languages.Features.GenerateClaim.GenerateClaim;

public class ClaimGenerationCriteria(
    string name,
    Guid tradingPartnerId,
    int gracePeriod,
    GenerationFrequency frequency,
    DateOnly? latestClaimEndDate,
    string[] agreementIds = null,
    DateOnly? oneOffEndDate = default,
    DateOnly? earliestStartDate = default,
    Guid? calendarId = default)
{
    public string Name { get; set; } = name;

    public Guid TradingPartnerId { get; set; } = tradingPartnerId;

    public string[] AgreementIds { get; set; } = agreementIds;
    public int GracePeriod { get; set; } = gracePeriod;
    public GenerationFrequency Frequency { get; set; } = frequency;
    public DateOnly? LatestClaimEndDate { get; set; } = latestClaimEndDate;
    public DateOnly? OneOffEndDate { get; set; } = oneOffEndDate;
    public DateOnly? EarliestStartDate { get; set; } = earliestStartDate;
    public Guid? CalendarId { get; set; } = calendarId;

    /// <summary>
    /// Starting values are an empty name, a default trading partner Guid, a grace period of 1,
    /// monthly frequency, a null latest end date and null agreement ids. Built as-is, this object
    /// fails both the name rule and the agreement rule, so a caller must fill those in first.
    /// </summary>
    public static ClaimGenerationCriteria DefaultClaimGenerationCriteria => new(
        string.Empty,
        default,
        1,
        GenerationFrequency.Monthly,
        default,
        default
    );

    public class ClaimGenerationCriteriaValidator : AbstractValidator<ClaimGenerationCriteria>
    {
        public ClaimGenerationCriteriaValidator()
        {
            RuleFor(x => x.Name)
                .NotEmpty()
                .WithMessage(General.NameIsEmpty);

            RuleFor(x => x.TradingPartnerId)
                .NotNull()
                .WithMessage(GenerateClaim.TradingPartnerIsEmpty);

            // Null and empty arrays fail with the same message, and any non-empty array passes
            // without its ids being checked.
            RuleFor(x => x.AgreementIds)
                .Must(x => x is not null && x.Length != 0)
                .WithMessage(GenerateClaim.AgreementIsEmpty);

            RuleFor(x => x.GracePeriod)
                .NotNull()
                .WithMessage(General.GracePeriodIsEmpty);

            // Accepts 1 through 31 inclusive, so 0 and 32 fail while the default of 1 passes.
            RuleFor(x => x.GracePeriod)
                .InclusiveBetween(1, 31)
                .WithMessage(General.GracePeriodOutOfRange);

            RuleFor(x => x.Frequency)
                .NotNull()
                .WithMessage(General.FrequencyIsEmpty);

            RuleFor(x => x.OneOffEndDate)
                .Must((criteria, oneOffEndDate) =>
                {
                    // With no earliest start date there is nothing to compare, so any one-off end date
                    // passes this rule.
                    if (oneOffEndDate.HasValue && criteria.EarliestStartDate.HasValue)
                    {
                        // Equal dates pass, but an end date one day before the earliest start date
                        // fails.
                        return oneOffEndDate >= criteria.EarliestStartDate;
                    }

                    return true;
                })
                .WithMessage(GenerateClaim.OneOffEndDateCannotBeBeforeTheEarliestStartDate);

            // Only the one-off frequency requires an end date; with any other frequency a null end
            // date passes.
            RuleFor(x => x.OneOffEndDate)
                .Must((criteria, oneOffEndDate) =>
                    criteria.Frequency != GenerationFrequency.OneOff ||
                    oneOffEndDate.HasValue)
                .WithMessage(GenerateClaim.OneOffEndDateIsRequiredForThisFrequency);

            // Only UseCustomCalendar requires a calendar id; other frequencies allow one but do
            // not need it.
            RuleFor(x => x.CalendarId)
                .Must((criteria, calendarId) =>
                    criteria.Frequency != GenerationFrequency.UseCustomCalendar ||
                    calendarId.HasValue)
                .WithMessage(GenerateClaim.CustomCalendarIsRequiredForThisFrequency);
        }
    }
}
