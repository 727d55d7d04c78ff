/*
 * Bundles claim IDs into one bulk-delete request with its route template.
 */
namespace ClaimsManagement.Shared.Features.Listing.Claims;

public record BulkDeleteClaimsRequest(IEnumerable<Guid> ClaimIds) : IRequest<VoidResult<string>>
{
    public const string RouteTemplate = "api/bulk-delete-claims";
}
