/*
 * Modes of the agreements listing. Each carries an EnumDisplayName naming a resource key and
 * resource class for its localised label. Categorize takes its text from General, and
 * SchedulingErrors uses the AutoSchedulerErrorState key instead of its own name.
 */
using Enable.EnumDisplayName;
using ClaimsManagement.Languages.Features.AgreementsListing;
using ClaimsManagement.Languages.General;

namespace ClaimsManagement.Client.Features.AgreementsListing.Shared
{
    public enum AgreementListingMode
    {
        [EnumDisplayName(nameof(General.Categorize), typeof(General))]
        Categorize,

        [EnumDisplayName(nameof(ClaimsManagement.Languages.Features.AgreementsListing.AgreementsListing.AutoSchedulerErrorState), typeof(ClaimsManagement.Languages.Features.AgreementsListing.AgreementsListing))]
        SchedulingErrors,

        [EnumDisplayName(nameof(ClaimsManagement.Languages.Features.AgreementsListing.AgreementsListing.Schedule), typeof(ClaimsManagement.Languages.Features.AgreementsListing.AgreementsListing))]
        Schedule
    }
}
