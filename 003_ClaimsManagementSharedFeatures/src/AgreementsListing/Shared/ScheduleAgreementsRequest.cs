namespace ClaimsManagement.Shared.Features.AgreementsListing.Shared;

/// <summary>
/// Request to schedule agreements
/// </summary>
/// <param name="AgreementIds">The agreements to schedule</param>
public record ScheduleAgreementsRequest(IEnumerable<string> AgreementIds) : IRequest<VoidResult<string>> 
{
    /// <summary>
    /// The route to schedule agreements.
    /// </summary>
    public const string RouteTemplate = "api/schedule-agreements";
}
