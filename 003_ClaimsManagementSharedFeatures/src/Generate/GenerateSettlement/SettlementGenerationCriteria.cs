/*
 * Holds the mutable inputs for generating settlements, set through a primary constructor where
 * agreement ids, end dates and calendar are optional. It also offers a default instance and a
 * nested FluentValidation validator. The validator requires a name and agreements and a grace
 * period from 1 to 31, and it requires an end date or a calendar when the frequency needs one.
 */
namespace ClaimsManagement.Shared.Features.Generate.GenerateSettlement;

using System;
using FluentValidation;
using ClaimsManagement.Languages.General;
using ClaimsManagement.Shared.Features.Shared;

public class SettlementGenerationCriteria(
    string name,
    Guid tradingPartnerId,
    int gracePeriod,
    GenerationFrequency frequency,
    DateOnly? latestSettlementEndDate,
    string[] agreementIds = null,
    DateOnly? oneOffEndDate = null,
    DateOnly? earliestStartDate = null,
    Guid? calendarId = null)
{
    public string Name { get; set; } = name;

    public Guid TradingPartnerId { get; set; } = tradingPartnerId;
    /// <summary>
    /// When omitted this stays null, which the validator rejects, so callers must supply at least
    /// one id before validation passes.
    /// </summary>
    public string[] AgreementIds { get; set; } = agreementIds;

    public int GracePeriod { get; set; } = gracePeriod;

    public GenerationFrequency Frequency { get; set; } = frequency;
    public DateOnly? LatestSettlementEndDate { get; set; } = latestSettlementEndDate;
    public DateOnly? OneOffEndDate { get; set; } = oneOffEndDate;
    public DateOnly? EarliestStartDate { get; set; } = earliestStartDate;
    public Guid? CalendarId { get; set; } = calendarId;

    /// <summary>
    /// Each read builds a new instance, so edits never leak into later defaults; its empty name and
    /// null agreements fail validation until filled in.
    /// </summary>
    public static SettlementGenerationCriteria DefaultSettlementGenerationCriteria =>
        new(
            name: string.Empty,
            tradingPartnerId: default,
            gracePeriod: 1,
            frequency: GenerationFrequency.Monthly,
            latestSettlementEndDate: null);

    public class SettlementGenerationCriteriaValidator : AbstractValidator<SettlementGenerationCriteria>
    {
        public SettlementGenerationCriteriaValidator()
        {
            RuleFor(x => x.Name)
                .NotEmpty().WithMessage(General.NameIsEmpty);

            RuleFor(x => x.TradingPartnerId)
                .NotNull().WithMessage(Languages.Features.GenerateClaim.GenerateClaim.TradingPartnerIsEmpty);

            RuleFor(x => x.AgreementIds)
                .Must(x => x is not null && x.Length != 0).WithMessage(Languages.Features.GenerateClaim.GenerateClaim.AgreementIsEmpty);

            RuleFor(x => x.GracePeriod)
                .NotNull().WithMessage(General.GracePeriodIsEmpty);

            // Both ends are inclusive: 1 and 31 pass, while 0 and 32 fail with the out-of-range
            // message.
            RuleFor(x => x.GracePeriod)
                .InclusiveBetween(1, 31).WithMessage(General.GracePeriodOutOfRange);

            RuleFor(x => x.Frequency)
                .NotNull().WithMessage(General.FrequencyIsEmpty);

            // When EarliestStartDate is null, there is no lower bound, so any set end date
            // passes this rule.
            RuleFor(x => x.OneOffEndDate)
                .Must((criteria, oneOffEndDate) =>
                {
                    if (oneOffEndDate is not null)
                    {
                        // An end date equal to the earliest start date passes, because the
                        // comparison is inclusive.
                        return criteria.EarliestStartDate is null || oneOffEndDate >= criteria.EarliestStartDate;
                    }

                    return true;
                }).WithMessage(Languages.Features.GenerateClaim.GenerateClaim.OneOffEndDateCannotBeBeforeTheEarliestStartDate);

            // Only a OneOff frequency needs an end date; for every other frequency this rule
            // passes whether or not one is set.
            RuleFor(x => x.OneOffEndDate)
                .Must((criteria, oneOffEndDate) =>
                {
                    return criteria.Frequency != GenerationFrequency.OneOff || oneOffEndDate is not null;
                }).WithMessage(Languages.Features.GenerateClaim.GenerateClaim.OneOffEndDateIsRequiredForThisFrequency);

            // A calendar id is required only for UseCustomCalendar, and this rule ignores it for
            // other frequencies.
            RuleFor(x => x.CalendarId)
                .Must((criteria, calendarId) =>
                {
                    return criteria.Frequency != GenerationFrequency.UseCustomCalendar || calendarId is not null;
                }).WithMessage(Languages.Features.GenerateClaim.GenerateClaim.CustomCalendarIsRequiredForThisFrequency);
        }
    }
}
