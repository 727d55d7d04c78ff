/*
 * Posts a settlement-payments search to the server and returns the matching payments, unwrapping
 * the server's Result to its Payload. Payment resolves through the static import of
 * SearchSettlementsPaymentsRequest, so it is the type nested in that request.
 */
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Payments.PaymentsListing.Settlements;
using MediatR;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;
using static ClaimsManagement.Shared.Features.Payments.PaymentsListing.Settlements.SearchSettlementsPaymentsRequest;

namespace ClaimsManagement.Client.Features.Payments.PaymentsListing.Settlements;

public class SettlementsPaymentsListingHandler
    : IRequestHandler<SearchSettlementsPaymentsRequest,
        Result<Payment[]>>
{
    private readonly ILogger<SettlementsPaymentsListingHandler> _logger;
    private readonly HttpClient _httpClient;

    public SettlementsPaymentsListingHandler(
        ILogger<SettlementsPaymentsListingHandler> logger,
        HttpClient httpClient)
    {
        _logger = logger;
        _httpClient = httpClient;
    }

    public async Task<Result<Payment[]>> Handle(
        SearchSettlementsPaymentsRequest request,
        CancellationToken cancellationToken)
    {
        try
        {
            HttpResponseMessage response = await _httpClient.PostAsJsonAsync(
                "api/settlements-payments", request, cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                Result<Payment[]> listPaymentsResponse =
                    await response.Content.ReadFromJsonAsync<Result<Payment[]>>(
                        cancellationToken);
                // A null Payload is returned as Success with an empty array. To callers, a search
                // with no matches and a response with a missing payload therefore look the same.
                return Result<Payment[]>.Success(listPaymentsResponse.Payload ?? []);
            }

            // Failing HTTP statuses are not told apart; each one produces the same detail-free
            // Error.
            return Result<Payment[]>.Error();
        }
        catch (Exception ex)
        {
            // Failures in sending the request, in reading the JSON, or from cancellation all end
            // here. They are logged before the Error is returned.
            _logger.LogError(ex, "Error dispatching GetPaymentsRequest");
            return Result<Payment[]>.Error();
        }
    }
}
