/*
 * Sends a bulk-action status query to the server as a JSON POST and returns the server's Result. A
 * non-success HTTP status or any thrown exception becomes an error Result, so callers such as the
 * polling loop get a value rather than an exception.
 */
using System.Net.Http.Json;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.AgreementsListing.Shared;
using MediatR;

namespace ClaimsManagement.Client.Features.AgreementsListing.Shared;

public class CheckBulkActionStatusHandler(HttpClient httpClient, ILogger<CheckBulkActionStatusHandler> logger)
    : IRequestHandler<CheckBulkActionStatusRequest, Result<CheckBulkActionStatusRequest.BulkActionStatusResult>>
{
    private readonly HttpClient _httpClient = httpClient;
    private readonly ILogger<CheckBulkActionStatusHandler> _logger = logger;

    public async Task<Result<CheckBulkActionStatusRequest.BulkActionStatusResult>> Handle(CheckBulkActionStatusRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var response = await _httpClient.PostAsJsonAsync("api/check-bulk-action-request", request, cancellationToken);
            
            if(response.IsSuccessStatusCode)
            {
                var bulkActionResult = await response.Content.ReadFromJsonAsync<Result<CheckBulkActionStatusRequest.BulkActionStatusResult>>(cancellationToken: cancellationToken);
                // The server's result is passed on as it is, so an error flag inside a
                // successful response body reaches the caller; an empty body throws and is caught below.
                return bulkActionResult;
            }

            // A non-success status returns an error without logging, so only exceptions reach the
            // log.
            return Result<CheckBulkActionStatusRequest.BulkActionStatusResult>.Error();
        }
        catch (Exception ex)
        {
            // Catching Exception also catches cancellation, so a cancelled call yields an error
            // Result instead of propagating.
            _logger.LogError(ex, "Error dispatching CheckBulkActionStatusRequest");
            return Result<CheckBulkActionStatusRequest.BulkActionStatusResult>.Error();
        }
    }
}
