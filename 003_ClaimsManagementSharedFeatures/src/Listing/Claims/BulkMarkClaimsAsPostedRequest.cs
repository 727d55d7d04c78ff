/*
 * Carries a collection of claim ids to mark as posted, as a MediatR request answered by
 * VoidResult<string>.
 */
using MediatR;

// ReSharper disable once CheckNamespace
namespace ClaimsManagement.Shared.Features.Listing.Claims
{
    public record BulkMarkClaimsAsPostedRequest(IEnumerable<Guid> ClaimIds) : IRequest<VoidResult<string>>
    {
        public const string RouteTemplate = "api/bulk-mark-claims-as-posted";
    }
}
