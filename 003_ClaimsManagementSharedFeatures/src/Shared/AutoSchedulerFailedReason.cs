/*
 * Gives the reasons an automatic scheduling run can fail, with display names drawn from the
 * agreements listing resources rather than the shared ones.
 */
using Enable.EnumDisplayName;

namespace ClaimsManagement.Shared.Features.Shared;
using ClaimsManagement.Languages.Features.AgreementsListing;

public enum AutoSchedulerFailedReason
{
    /// <summary>
    /// TransientError shows the text of the UnexpectedError entry, not an entry with its own name.
    /// </summary>
    [EnumDisplayName(nameof(AgreementsListing.UnexpectedError), typeof(AgreementsListing))]
    TransientError,
    [EnumDisplayName(nameof(AgreementsListing.CustomCalendarFrequencySelectedWithoutCustomCalendarId), typeof(AgreementsListing))]
    CustomCalendarFrequencySelectedWithoutCustomCalendarId,
    [EnumDisplayName(nameof(AgreementsListing.CustomCalendarDoesNotExist), typeof(AgreementsListing))]
    CustomCalendarDoesNotExist,
    [EnumDisplayName(nameof(AgreementsListing.CustomCalendarDoesNotCoverFullPeriod), typeof(AgreementsListing))]
    CustomCalendarDoesNotCoverFullPeriod
}
