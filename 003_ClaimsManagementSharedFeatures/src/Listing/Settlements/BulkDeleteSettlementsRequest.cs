/*
 * MediatR request that asks for bulk deletion of settlements by claim id and returns a
 * string-typed VoidResult.
 */
using MediatR;

namespace ClaimsManagement.Shared.Features.Listing.Settlements;

public record BulkDeleteSettlementsRequest(
        IEnumerable<Guid> ClaimIds
    )
    : IRequest<VoidResult<string>>
{
    public const string RouteTemplate = @"api/bulk-delete-settlements";
}
