/*
 * Asks the server, through a JSON POST, for the current status of a download request and returns
 * that status to the MediatR caller as a Result. A non-success HTTP status becomes an error
 * Result. Any thrown exception is logged and also becomes an error Result, so callers never see an
 * exception from this handler.
 */
using ClaimsManagement.Shared.Features.Manage.Shared.Files;
using MediatR;
using Microsoft.Extensions.Logging;

namespace ClaimsManagement.Client.Features.Manage.Shared.Files;

using Shared = ClaimsManagement.Shared;

public class CheckWhenStatusOfDownloadRequestChangesHandler : IRequestHandler<CheckDownloadStatusRequest, Shared.Result<CheckDownloadStatusRequest.DownloadStatusResult>>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<CheckWhenStatusOfDownloadRequestChangesHandler> _logger;

    public CheckWhenStatusOfDownloadRequestChangesHandler(HttpClient httpClient, ILogger<CheckWhenStatusOfDownloadRequestChangesHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<Shared.Result<CheckDownloadStatusRequest.DownloadStatusResult>> Handle(CheckDownloadStatusRequest request, CancellationToken cancellationToken)
    {
        try {
            var response = await _httpClient.PostAsJsonAsync("api/check-download-status-request", request, cancellationToken);
            if(!response.IsSuccessStatusCode) {
                return Shared.Result<CheckDownloadStatusRequest.DownloadStatusResult>.Error();
            }
            // Only the Payload is taken from the server's Result body. It is rewrapped as a new
            // success, whatever success flag the body carried.
            var result =  await response.Content.ReadFromJsonAsync<Shared.Result<CheckDownloadStatusRequest.DownloadStatusResult>>(cancellationToken);
            return Shared.Result<CheckDownloadStatusRequest.DownloadStatusResult>.Success(result.Payload);
        } catch(Exception ex) {
            _logger.LogError(ex, "Error dispatching CheckDownloadStatusRequest");
            return Shared.Result<CheckDownloadStatusRequest.DownloadStatusResult>.Error();        
        }
    }
}
