/*
 * Serves activity-listing requests on the client by posting each request as JSON to the server's
 * activity-log endpoint and returning the listed activities wrapped in a Result.
 */
using System.Net.Http.Json;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.ActivityListing;
using MediatR;
using Microsoft.Extensions.Logging;

namespace ClaimsManagement.Client.Features.ActivityListing;

public class GetActivityListingHandler : IRequestHandler<GetActivityListingRequest, Result<GetActivityListingRequest.Activity[]>>
{
    private readonly ILogger<GetActivityListingHandler> _logger;
    private readonly HttpClient _httpClient;

    public GetActivityListingHandler(ILogger<GetActivityListingHandler> logger, HttpClient httpClient)
    {
        _logger = logger;
        _httpClient = httpClient;
    }

    public async Task<Result<GetActivityListingRequest.Activity[]>> Handle(GetActivityListingRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var response = await _httpClient.PostAsJsonAsync("api/activity-log", request, cancellationToken);
            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadFromJsonAsync<Result<GetActivityListingRequest.Activity[]>>(cancellationToken);
                // A missing payload becomes an empty array, so a successful result never carries a
                // null list.
                return Result<GetActivityListingRequest.Activity[]>.Success(result!.Payload ?? Array.Empty<GetActivityListingRequest.Activity>());
            }
            // A non-success status code returns Error without logging anything.
            return Result<GetActivityListingRequest.Activity[]>.Error();
        }
        catch (Exception ex)
        {
            // Any exception, including network failures, cancellation or bad JSON, is logged and
            // turned into Error instead of propagating to the caller.
            _logger.LogError(ex, "Error dispatching SearchClaimsRequest");
            return Result<GetActivityListingRequest.Activity[]>.Error();
        }
    }
}
