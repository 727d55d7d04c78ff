/*
 * Query for the state of a claim's pending download, answered with whether it errored and the
 * resulting file name.
 */
namespace ClaimsManagement.Shared.Features.Manage.Shared.Files;

public record CheckDownloadStatusRequest(Guid DownloadRequestId, Guid ClaimId) : IRequest<Result<CheckDownloadStatusRequest.DownloadStatusResult>>
{
    public record DownloadStatusResult(bool DownloadHasErrored, string FileName);

    public const string RouteTemplate = "api/check-download-status-request";
}
