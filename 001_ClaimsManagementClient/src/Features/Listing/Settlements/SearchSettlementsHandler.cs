/*
 * Runs an advanced settlement search on the server and returns the matching Claim array. Handle
 * posts the search request as JSON; on a success status it reads the server's Result and rewraps
 * its Payload, while a non-success status, or an exception once it is logged, gives an Error.
 */
using System.Net.Http.Json;
using ClaimsManagement.Shared;
using MediatR;
using Microsoft.Extensions.Logging;
using ClaimsManagement.Shared.Features.Listing.Settlements;

namespace ClaimsManagement.Client.Features.Listing.Settlements;

public class SearchSettlementsHandler : IRequestHandler<SearchSettlementsRequest, Result<SearchSettlementsRequest.Claim[]?>>
{
    private readonly ILogger<SearchSettlementsHandler> _logger;
    private readonly HttpClient _httpClient;

    public SearchSettlementsHandler(ILogger<SearchSettlementsHandler> logger, HttpClient httpClient)
    {
        _logger = logger;
        _httpClient = httpClient;
    }

    public async Task<Result<SearchSettlementsRequest.Claim[]?>> Handle(SearchSettlementsRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var endpointResult = await _httpClient.PostAsJsonAsync("api/settlements-advanced-search", request, cancellationToken);

            if (endpointResult.IsSuccessStatusCode)
            {
                // The body is read as a Result of a non-nullable array, though this handler's own
                // result type allows null.
                var result = await endpointResult.Content.ReadFromJsonAsync<Result<SearchSettlementsRequest.Claim[]>>(cancellationToken);

                // A null Payload becomes an empty array, so a successful search never hands the
                // caller null; a body with no Payload yields Success with zero claims.
                return Result<SearchSettlementsRequest.Claim[]?>.Success(result!.Payload ?? []);
            }

            return Result<SearchSettlementsRequest.Claim[]?>.Error();
        }
        catch (Exception e)
        {
            // Exceptions, cancellation included, are logged and turned into Error rather than
            // rethrown.
            _logger.LogError(e, "Error dispatching SearchSettlementsRequest");
            return Result<SearchSettlementsRequest.Claim[]?>.Error();
        }
    }

}
