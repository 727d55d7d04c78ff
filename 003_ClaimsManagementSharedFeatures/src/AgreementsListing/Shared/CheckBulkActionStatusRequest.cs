/*
 * MediatR request that asks, by a bulk action's Guid, whether that action has completed or
 * errored, with both flags returned inside a Result.
 */
using MediatR;

namespace ClaimsManagement.Shared.Features.AgreementsListing.Shared;

public record CheckBulkActionStatusRequest(
    Guid BulkActionRequestId
) : IRequest<Result<CheckBulkActionStatusRequest.BulkActionStatusResult>>
{
    public const string RouteTemplate = "api/check-bulk-action-request";

    public record BulkActionStatusResult(
        bool BulkActionHasErrored,
        bool BulkActionCompleted
    );
}
