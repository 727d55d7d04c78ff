/*
 * MediatR handler that turns a SearchRequest into an HTTP GET on the route built from the search
 * term, and reads the JSON body directly as a Result of claim-or-settlement records.
 */
using System.Net.Http.Json;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Home.Shared.Search;
using MediatR;

namespace ClaimsManagement.Client.Features.Home.Shared.Search;

public class SearchHandler : IRequestHandler<SearchRequest, Result<SearchRequest.ClaimOrSettlement[]>>
{
    public SearchHandler(HttpClient httpClient, ILogger<SearchHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    private readonly HttpClient _httpClient;
    private readonly ILogger<SearchHandler> _logger;

    public async Task<Result<SearchRequest.ClaimOrSettlement[]>> Handle(SearchRequest request,
        CancellationToken cancellationToken)
    {
        // Any exception, including a non-success status, bad JSON or cancellation, is logged and
        // returned as an error Result, so callers check IsSuccess instead of catching.
        try
        {
            return await _httpClient.GetFromJsonAsync<Result<SearchRequest.ClaimOrSettlement[]>>(
                SearchRequest.GetRoute(request.SearchTerm),
                cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error dispatching SearchRequest");
            return Result<SearchRequest.ClaimOrSettlement[]>.Error();
        }
    }
}
