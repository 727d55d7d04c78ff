/*
 * Defines a MediatR request that takes a download request id and returns whether that download
 * errored, plus an optional file name.
 */
using MediatR;

namespace ClaimsManagement.Shared.Features.Listing;

public record CheckDownloadStatusRequest(
    Guid DownloadRequestId
    )
    : IRequest<Result<CheckDownloadStatusRequest.DownloadStatusResult>>
{
    public record DownloadStatusResult(
        bool DownloadHasErrored,
        string? FileName
        );
    public const string RouteTemplate = @"api/check-listing-download-status-request";
}
