/*
 * Asks the server for the current state of a listing download request and returns it as a Result.
 * Handle posts the request as JSON; a success status has its Result body read and its Payload
 * rewrapped, while any other status, or an exception once it is logged, gives a plain Error with
 * no payload.
 */
using System.Net.Http.Json;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Listing;
using MediatR;
using Microsoft.Extensions.Logging;

namespace ClaimsManagement.Client.Features.Listing;

public class CheckWhenStatusOfDownloadRequestChangesHandler : IRequestHandler<CheckDownloadStatusRequest, Result<CheckDownloadStatusRequest.DownloadStatusResult>>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<CheckWhenStatusOfDownloadRequestChangesHandler> _logger;

    public CheckWhenStatusOfDownloadRequestChangesHandler(HttpClient httpClient, ILogger<CheckWhenStatusOfDownloadRequestChangesHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<Result<CheckDownloadStatusRequest.DownloadStatusResult>> Handle(CheckDownloadStatusRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var endpointResult = await _httpClient.PostAsJsonAsync("api/check-listing-download-status-request", request, cancellationToken);

            if (endpointResult.IsSuccessStatusCode)
            {
                var result = await endpointResult.Content.ReadFromJsonAsync<Result<CheckDownloadStatusRequest.DownloadStatusResult>>(cancellationToken);

                // Only the Payload of the deserialized server Result is carried over, into a fresh
                // success result.
                return Result<CheckDownloadStatusRequest.DownloadStatusResult>.Success(result!.Payload);
            }

            return Result<CheckDownloadStatusRequest.DownloadStatusResult>.Error();
        }
        catch (Exception e)
        {
            // Any exception, including cancellation through the token, is logged here and reported
            // as Error instead of being rethrown.
            _logger.LogError(e, "Error dispatching CheckDownloadStatusRequest");
            return Result<CheckDownloadStatusRequest.DownloadStatusResult>.Error();
        }
    }
}
