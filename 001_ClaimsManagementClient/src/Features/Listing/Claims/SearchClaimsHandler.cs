/*
 * Runs an advanced claim search by POSTing the request as JSON and reading back a Result that
 * wraps an array of claims. On a success status the payload is rewrapped in a new Success result.
 * Other statuses and any exceptions give an Error with no message, and only the exceptions are
 * logged.
 */
using System.Net.Http.Json;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Listing.Claims;
using MediatR;
using Microsoft.Extensions.Logging;

namespace ClaimsManagement.Client.Features.Listing.Claims;

public class SearchClaimsHandler : IRequestHandler<SearchClaimsRequest, Result<SearchClaimsRequest.Claim[]>>
{
  private readonly ILogger<SearchClaimsHandler> _logger;
  private readonly HttpClient _httpClient;

  public SearchClaimsHandler(ILogger<SearchClaimsHandler> logger, HttpClient httpClient)
  {
    _logger = logger;
    _httpClient = httpClient;
  }

  public async Task<Result<SearchClaimsRequest.Claim[]>> Handle(SearchClaimsRequest request, CancellationToken cancellationToken)
  {
    try
    {
      var response = await _httpClient.PostAsJsonAsync("api/advanced-search", request, cancellationToken);

      if (response.IsSuccessStatusCode)
      {
        var result = await response.Content.ReadFromJsonAsync<Result<SearchClaimsRequest.Claim[]>>(cancellationToken);
        // Only the payload of the server's Result is used. A null payload becomes an empty array,
        // so callers get [] rather than null when nothing matches.
        return Result<SearchClaimsRequest.Claim[]>.Success(result!.Payload ?? []);
      }

      // A non-success status returns an error without logging anything.
      return Result<SearchClaimsRequest.Claim[]>.Error();
    }
    catch (Exception e)
    {
      _logger.LogError(e, "Error dispatching SearchClaimsRequest");
      return Result<SearchClaimsRequest.Claim[]>.Error();
    }
  }
}
