/*
 * Asks the server which claims a payment that is still being created may be allocated to, and
 * returns them as a client Result. The request is posted as JSON, the body is read as a serialized
 * Result, and its Payload becomes the success value. Error statuses and exceptions both collapse
 * to an Error with no message.
 */
namespace ClaimsManagement.Client.Features.Payments.PaymentsListing.Claims;

using System.Net.Http.Json;
using MediatR;
using Microsoft.Extensions.Logging;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Payments.PaymentsListing.Claims;
using ClaimsManagement.Shared.Features.Payments.PaymentsListing.Claims.CreatePayment;

public class GetAllocatableClaimsForNewPaymentHandler : IRequestHandler<GetAllocatableClaimsForNewPaymentRequest,
    Result<ClaimForPaymentAllocation[]>>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<ClaimsPaymentsListingHandler> _logger;

    public GetAllocatableClaimsForNewPaymentHandler(
        ILogger<ClaimsPaymentsListingHandler> logger, HttpClient httpClient)
    {
        _logger = logger;
        _httpClient = httpClient;
    }

    public async Task<Result<ClaimForPaymentAllocation[]>>
        Handle(GetAllocatableClaimsForNewPaymentRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // Invoke API and serialize to byte stream
            HttpResponseMessage response =
                await _httpClient.PostAsJsonAsync("api/payments/get-allocatable-claims-for-new-payment", request,
                    cancellationToken);
            // A non-2xx status skips body reading entirely and falls through to the Error below.
            if (response.IsSuccessStatusCode)
            {
                Result<ClaimForPaymentAllocation[]> result =
                    await response.Content.ReadFromJsonAsync<Result<ClaimForPaymentAllocation[]>>(
                        cancellationToken: cancellationToken);
                // Success follows the HTTP status alone. A null Payload becomes an empty array, so
                // a reply with no claims still gives Success with zero items rather than a null.
                return Result<ClaimForPaymentAllocation[]>.Success(result.Payload ??
                                                                   Array.Empty<
                                                                       ClaimForPaymentAllocation>());
            }

            return Result<ClaimForPaymentAllocation[]>.Error();
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Error dispatching GetPaymentsRequest");
            return Result<ClaimForPaymentAllocation[]>.Error();
        }
    }
}
