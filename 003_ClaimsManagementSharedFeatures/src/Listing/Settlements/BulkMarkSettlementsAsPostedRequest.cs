/*
 * Bundles claim IDs into one request that marks settlements as posted, with its route template.
 */
namespace ClaimsManagement.Shared.Features.Listing.Settlements;

public record BulkMarkSettlementsAsPostedRequest(IEnumerable<Guid> ClaimIds) : IRequest<VoidResult<string>>
{
    public const string RouteTemplate = "api/bulk-mark-settlements-as-posted";
}
