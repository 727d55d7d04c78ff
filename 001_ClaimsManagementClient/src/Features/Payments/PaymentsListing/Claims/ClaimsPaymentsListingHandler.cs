/*
 * Posts a claims-payment search to the server and unwraps the server's JSON Result into a client
 * Result that holds the payment array. An HTTP success gives Success with a non-null array. Error
 * statuses and any thrown exception give Error, so the MediatR caller never handles an exception
 * from this path.
 */
namespace ClaimsManagement.Client.Features.Payments.PaymentsListing.Claims;

using System.Net.Http.Json;
using MediatR;
using Microsoft.Extensions.Logging;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Payments.PaymentsListing.Claims;

public class
    ClaimsPaymentsListingHandler : IRequestHandler<SearchClaimsPaymentsRequest,
    ClaimsManagement.Shared.Result<SearchClaimsPaymentsRequest.Payment[]>>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<ClaimsPaymentsListingHandler> _logger;

    public ClaimsPaymentsListingHandler(ILogger<ClaimsPaymentsListingHandler> logger, HttpClient httpClient)
    {
        _logger = logger;
        _httpClient = httpClient;
    }

    public async Task<ClaimsManagement.Shared.Result<SearchClaimsPaymentsRequest.Payment[]>> Handle(
        SearchClaimsPaymentsRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // Invoke API and serialize to byte stream
            HttpResponseMessage response =
                await _httpClient.PostAsJsonAsync("api/search-claims-payments", request, cancellationToken);
            if (response.IsSuccessStatusCode)
            {
                // The body is read as a serialized Result of the same shape, but only its Payload
                // is used, so success here follows the HTTP status and not any outcome inside the
                // body.
                Result<SearchClaimsPaymentsRequest.Payment[]> result =
                    await response.Content.ReadFromJsonAsync<Result<SearchClaimsPaymentsRequest.Payment[]>>(
                        cancellationToken: cancellationToken);
                // A null Payload is replaced with an empty array, so a reply whose Payload is null
                // gives Success with a length of 0, and callers can enumerate it without a null
                // check.
                return Result<SearchClaimsPaymentsRequest.Payment[]>.Success(
                    result.Payload ?? Array.Empty<SearchClaimsPaymentsRequest.Payment>());
            }

            return Result<SearchClaimsPaymentsRequest.Payment[]>.Error();
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Error dispatching GetPaymentsRequest");
            return Result<SearchClaimsPaymentsRequest.Payment[]>.Error();
        }
    }
}
