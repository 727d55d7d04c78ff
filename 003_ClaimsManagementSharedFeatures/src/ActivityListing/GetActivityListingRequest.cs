using ClaimsManagement.Shared.Features.Shared;

namespace ClaimsManagement.Shared.Features.ActivityListing;

/// <summary>
/// Request for get activity listing
/// </summary>
public record GetActivityListingRequest : IRequest<Result<GetActivityListingRequest.Activity[]>>
{
    /// <summary>
    /// The route template for the Get Activity Listing endpoint.
    /// </summary>
    public const string RouteTemplate = "api/activity-log";

    /// <summary>
    /// Optional search string to find within message
    /// </summary>
    public string? SearchString { get; set; }

    /// <summary>
    /// Optional start date to filter by
    /// </summary>
    public DateOnly? StartDate { get; set; }

    /// <summary>
    /// Optional end date to filter by
    /// </summary>
    public DateOnly? EndDate { get; set; }

    /// <summary>
    /// By default all events will be returned.
    /// </summary>
    public ActivityLogEvent[] Events { get; set; }

    /// <summary>
    /// Filter results on user IDs
    /// </summary>
    public List<Guid> UserIds { get; set; } = new List<Guid>();

    /// <summary>
    /// Record model of single Activity
    /// </summary>
    /// <param name="ClaimOrSettlementId">null if event is not claim or settlement related.</param>
    /// <param name="ClaimOrSettlementName">null if UserId is not null. Could be Claim or Settlement Case</param>
    /// <param name="UserName">null if event is not a user event</param>
    /// <param name="Event">enumeration value of event.</param>
    /// <param name="JsonPayload">Event papyload based on event type. Examples ErrorEventPayload, UserWithRoleEventPayload and UserWithRoleAndSelectedItemsEventPayload</param>
    /// <param name="Timestamp">Event timestamp</param>
    /// <param name="UrlData">relative URL to the claim or settlement</param>
    public record Activity(
        Guid? ClaimOrSettlementId,
        string? ClaimOrSettlementName,
        string? UserName,
        ActivityLogEvent Event,
        string? JsonPayload,
        DateTimeOffset Timestamp,
        string? UrlData);
}
