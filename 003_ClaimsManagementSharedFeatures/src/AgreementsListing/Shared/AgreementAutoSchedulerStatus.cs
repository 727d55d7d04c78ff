/*
 * Lists the states an agreement's auto-scheduler can be in. Each member is tied through
 * EnumDisplayName to a resource key and a resource class that supply its display text.
 */
using Enable.EnumDisplayName;
using AgreementsListingResources = ClaimsManagement.Languages.Features.AgreementsListing.AgreementsListing;
using SharedResources = ClaimsManagement.Languages.General.Shared;

namespace ClaimsManagement.Shared.Features.AgreementsListing.Shared;

public enum AgreementAutoSchedulerStatus
{
    [EnumDisplayName(nameof(AgreementsListingResources.Errored), typeof(AgreementsListingResources))]
    Errored,

    [EnumDisplayName(nameof(AgreementsListingResources.NotScheduled), typeof(AgreementsListingResources))]
    NotScheduled,

    /// <summary>
    /// Scheduled takes its text from the shared resources, while every other member uses the
    /// agreements-listing resources.
    /// </summary>
    [EnumDisplayName(nameof(SharedResources.Scheduled), typeof(SharedResources))]
    Scheduled,

    [EnumDisplayName(nameof(AgreementsListingResources.Rescheduling), typeof(AgreementsListingResources))]
    Rescheduling,

    [EnumDisplayName(nameof(AgreementsListingResources.Scheduling), typeof(AgreementsListingResources))]
    Scheduling
}
