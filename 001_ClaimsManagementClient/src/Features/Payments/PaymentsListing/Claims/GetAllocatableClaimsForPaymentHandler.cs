/*
 * Fetches the claims that an existing payment may be allocated to, posting the request as JSON and
 * unwrapping the server's Result body. The flow matches the new-payment lookup in this folder;
 * only the endpoint and the request type differ.
 */
namespace ClaimsManagement.Client.Features.Payments.PaymentsListing.Claims;

using System.Net.Http.Json;
using MediatR;
using Microsoft.Extensions.Logging;
using ClaimsManagement.Shared.Features.Payments.PaymentsListing.Claims.ClaimPaymentAllocation;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Payments.PaymentsListing.Claims;

public class GetAllocatableClaimsForPaymentHandler : IRequestHandler<GetAllocatableClaimsForPaymentRequest,
    Result<ClaimForPaymentAllocation[]>>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<ClaimsPaymentsListingHandler> _logger;

    public GetAllocatableClaimsForPaymentHandler(
        ILogger<ClaimsPaymentsListingHandler> logger, HttpClient httpClient)
    {
        _logger = logger;
        _httpClient = httpClient;
    }

    public async Task<Result<ClaimForPaymentAllocation[]>>
        Handle(GetAllocatableClaimsForPaymentRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // Invoke API and serialize to byte stream
            HttpResponseMessage response =
                await _httpClient.PostAsJsonAsync("api/payments/get-allocatable-claims-for-payment", request,
                    cancellationToken);
            if (response.IsSuccessStatusCode)
            {
                // Only Payload is taken from the deserialized Result, and any success flag inside
                // the body is not consulted.
                Result<ClaimForPaymentAllocation[]> result =
                    await response.Content.ReadFromJsonAsync<Result<ClaimForPaymentAllocation[]>>(
                        cancellationToken: cancellationToken);
                // An absent Payload becomes an empty array, so the returned Success always carries
                // a non-null array.
                return Result<ClaimForPaymentAllocation[]>.Success(result.Payload ??
                                                                   Array.Empty<ClaimForPaymentAllocation>());
            }

            return Result<ClaimForPaymentAllocation[]>.Error();
        }
        catch (Exception exception)
        {
            // Exceptions, including cancellation through the token, are logged and returned as
            // Error instead of being rethrown.
            _logger.LogError(exception, "Error dispatching GetPaymentsRequest");
            return Result<ClaimForPaymentAllocation[]>.Error();
        }
    }
}
