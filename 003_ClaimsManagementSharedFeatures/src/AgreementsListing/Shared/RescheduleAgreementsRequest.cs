namespace ClaimsManagement.Shared.Features.AgreementsListing.Shared;

/// <summary>
/// Request to reschedule agreements
/// </summary>
/// <param name="AgreementIds">The agreements to reschedule</param>
/// <param name="RescheduleRequestedAt">Allows rescheduling to be on a different date than 'now'.</param>
public record RescheduleAgreementsRequest(IEnumerable<string> AgreementIds, DateTimeOffset? RescheduleRequestedAt) : IRequest<VoidResult<string>> 
{
    /// <summary>
    /// The route to reschedule agreements.
    /// </summary>
    public const string RouteTemplate = "api/reschedule-agreements";
}
