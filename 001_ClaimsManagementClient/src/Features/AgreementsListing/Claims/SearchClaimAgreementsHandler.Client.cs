/*
 * Runs a claim agreement search by posting the request as JSON to the server and turning the reply
 * into a Result. A success status yields the server's payload, or an empty array when it is null;
 * any other status or a thrown exception yields an error result, and exceptions are logged first.
 */
using System.Net.Http.Json;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.AgreementsListing.Claims;
using ClaimsManagement.Shared.Features.AgreementsListing.Shared;
using MediatR;
using Microsoft.Extensions.Logging;

namespace ClaimsManagement.Client.Features.AgreementsListing.Claims;

public class SearchClaimAgreementsHandler : IRequestHandler<SearchClaimAgreementsRequest, Result<Agreement[]>>
{
    private readonly ILogger<SearchClaimAgreementsHandler> _logger;
    private readonly HttpClient _httpClient;

    public SearchClaimAgreementsHandler(ILogger<SearchClaimAgreementsHandler> logger, HttpClient httpClient)
    {
        _logger = logger;
        _httpClient = httpClient;
    }

    public async Task<Result<Agreement[]>> Handle(SearchClaimAgreementsRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var response = await _httpClient.PostAsJsonAsync("api/search-claim-agreements", request, cancellationToken);
            if (response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadFromJsonAsync<Result<Agreement[]>>(cancellationToken);
                // Only the body's Payload is rewrapped, so any error flag inside a success-status
                // reply is not looked at.
                return Result<Agreement[]>.Success(content!.Payload ?? []);
            }
            return Result<Agreement[]>.Error();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error dispatching SearchClaimAgreementsRequest");
            return Result<Agreement[]>.Error();
        }
    }
}
