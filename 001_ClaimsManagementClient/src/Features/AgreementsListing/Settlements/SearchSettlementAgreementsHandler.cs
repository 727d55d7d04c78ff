/*
 * Sends a MediatR settlement-agreement search to the server as a JSON POST and turns the reply
 * into a new Result holding the agreements. Callers get an error Result instead of an exception
 * when the status code is not a success or when an exception is thrown; exceptions are logged
 * first.
 */
using System.Net.Http.Json;

using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.AgreementsListing.Settlements;

using MediatR;

using Microsoft.Extensions.Logging;

namespace ClaimsManagement.Client.Features.AgreementsListing.Settlements;
using Shared = ClaimsManagement.Shared;
public class SearchSettlementAgreementsHandler : IRequestHandler<SearchSettlementAgreementsRequest, Result<Shared.Features.AgreementsListing.Shared.Agreement[]>>
{
    private readonly ILogger<SearchSettlementAgreementsHandler> _logger;
    private readonly HttpClient _httpClient;

    public SearchSettlementAgreementsHandler(ILogger<SearchSettlementAgreementsHandler> logger, HttpClient httpClient)
    {
        _logger = logger;
        _httpClient = httpClient;
    }

    public async Task<Result<Shared.Features.AgreementsListing.Shared.Agreement[]>> Handle(
        SearchSettlementAgreementsRequest request, 
        CancellationToken cancellationToken)
    {
        try
        {
            var response = await _httpClient.PostAsJsonAsync(
                "api/search-settlement-agreements",
                request, 
                cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadFromJsonAsync<Result<Shared.Features.AgreementsListing.Shared.Agreement[]>>(
                    cancellationToken: cancellationToken);

                // Only the payload is copied into a fresh success Result, and a null payload
                // becomes an empty array. A null body makes this dereference throw, which the
                // catch below turns into an error.
                return Result<Shared.Features.AgreementsListing.Shared.Agreement[]>.Success(payload: result!.Payload ?? []);
            }

            // Non-success status codes return an error carrying no server detail.
            return Result<Shared.Features.AgreementsListing.Shared.Agreement[]>.Error();
        }
        catch (Exception e)
        {
            // Cancellation via the token also lands here, so it is logged and reported as an
            // error.
            _logger.LogError(e, "Error dispatching SearchSettlementAgreementsRequest");
            return Result<Shared.Features.AgreementsListing.Shared.Agreement[]>.Error();
        }
    }
}
