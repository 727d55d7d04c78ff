/*
 * Fetches the settlements that an existing payment may be allocated to, posting the request as
 * JSON and unwrapping the server's Result. The element type is the SettlementForPaymentAllocation
 * nested inside GetAllocatableSettlementsForPaymentRequest. Only the payload of the server's
 * Result survives into the Result returned here.
 */
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Payments.PaymentsListing.Settlements.SettlementPaymentAllocation;
using MediatR;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;

namespace ClaimsManagement.Client.Features.Payments.PaymentsListing.Settlements;

/// <summary>
/// MediatR routes GetAllocatableSettlementsForPaymentRequest to this handler. Its response array
/// uses the request's own nested SettlementForPaymentAllocation type.
/// </summary>
public class GetAllocatableSettlementsForPaymentHandler
    : IRequestHandler<GetAllocatableSettlementsForPaymentRequest,
        Result<GetAllocatableSettlementsForPaymentRequest.SettlementForPaymentAllocation[]>>
{
    private readonly ILogger<GetAllocatableSettlementsForPaymentHandler> _logger;
    private readonly HttpClient _httpClient;

    public GetAllocatableSettlementsForPaymentHandler(
        ILogger<GetAllocatableSettlementsForPaymentHandler> logger,
        HttpClient httpClient)
    {
        _logger = logger;
        _httpClient = httpClient;
    }

    public async Task<Result<GetAllocatableSettlementsForPaymentRequest.SettlementForPaymentAllocation[]>> Handle(
        GetAllocatableSettlementsForPaymentRequest request,
        CancellationToken cancellationToken)
    {
        try
        {
            HttpResponseMessage response = await _httpClient.PostAsJsonAsync(
                    "api/payments/get-allocatable-settlements-for-payment", request, cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                // A body that does not fit the Result shape makes the read throw a JsonException.
                // The catch block below then turns that into Error.
                Result<GetAllocatableSettlementsForPaymentRequest.SettlementForPaymentAllocation[]>
                    listPaymentAllocationsResponse =
                        await response.Content.ReadFromJsonAsync<
                                Result<GetAllocatableSettlementsForPaymentRequest.SettlementForPaymentAllocation[]>>(
                            cancellationToken);

                // A missing Payload yields Success with an empty array. For example, a server
                // Result whose Payload is null gives the caller zero settlements rather than an
                // error.
                return Result<GetAllocatableSettlementsForPaymentRequest.SettlementForPaymentAllocation[]>.Success(listPaymentAllocationsResponse.Payload
                                                                                                                   ?? []);
            }

            // Any non-2xx status collapses to an Error, and the status code is not kept.
            return Result<GetAllocatableSettlementsForPaymentRequest.SettlementForPaymentAllocation[]>.Error();
        }
        catch (Exception ex)
        {
            // Cancellation of the token is caught here as well. A cancelled lookup is logged and
            // returned as Error instead of propagating.
            _logger.LogError(ex, "Error dispatching GetAllocatableSettlementsForPaymentRequest");
            return Result<GetAllocatableSettlementsForPaymentRequest.SettlementForPaymentAllocation[]>.Error();
        }
    }
}
