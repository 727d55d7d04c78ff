/*
 * Asks the server to create a download request from a listing and returns the Guid the server
 * sends back. Handle posts the request as JSON; a success status has its Result body read and its
 * Guid Payload rewrapped as success, while any other status, or an exception once it is logged,
 * gives an Error.
 */
using System.Net.Http.Json;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Listing;
using Microsoft.Extensions.Logging;

namespace ClaimsManagement.Client.Features.Listing;

public class GenerateErpDownloadRequestFromListingHandler : MediatR.IRequestHandler<GenerateErpDownloadRequestFromListingRequest, Result<Guid>>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<GenerateErpDownloadRequestFromListingHandler> _logger;

    public GenerateErpDownloadRequestFromListingHandler(HttpClient httpClient, ILogger<GenerateErpDownloadRequestFromListingHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<Result<Guid>> Handle(GenerateErpDownloadRequestFromListingRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var endpointResult = await _httpClient.PostAsJsonAsync("api/generate-erp-download-request-from-listing", request, cancellationToken);

            if (endpointResult.IsSuccessStatusCode)
            {
                var result = await endpointResult.Content.ReadFromJsonAsync<Result<Guid>>(cancellationToken);

                // Only the body's Payload is carried over, into a new success result.
                return Result<Guid>.Success(result!.Payload);
            }

            return Result<Guid>.Error();
        }
        catch (Exception e)
        {
            // Exceptions, cancellation included, are logged here and never reach the caller.
            _logger.LogError(e, "Error dispatching GenerateErpDownloadRequestFromListingRequest");
            return Result<Guid>.Error();
        }
    }
}
