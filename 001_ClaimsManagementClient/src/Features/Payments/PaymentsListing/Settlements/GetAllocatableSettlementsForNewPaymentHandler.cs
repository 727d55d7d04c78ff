/*
 * Asks the server which settlements a payment that is still being created may be allocated to,
 * posting the request as JSON. The server replies with its own Result wrapper. Its Payload is
 * unwrapped and put into a new client-side Result, so callers get a non-null array whenever the
 * call succeeds.
 */
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Payments.PaymentsListing.Settlements;
using ClaimsManagement.Shared.Features.Payments.PaymentsListing.Settlements.CreatePayment;
using ClaimsManagement.Shared.Features.Payments.PaymentsListing.Settlements.SettlementPaymentAllocation;
using MediatR;
using Microsoft.Extensions.Logging;

using System.Net.Http.Json;

namespace ClaimsManagement.Client.Features.Payments.PaymentsListing.Settlements;

public class GetAllocatableSettlementsForNewPaymentHandler
    : IRequestHandler<GetAllocatableSettlementsForNewPaymentRequest, 
        Result<SettlementForPaymentAllocation[]>>
{
    private readonly ILogger<SettlementsPaymentsListingHandler> _logger;
    private readonly HttpClient _httpClient;

    public GetAllocatableSettlementsForNewPaymentHandler(
        ILogger<SettlementsPaymentsListingHandler> logger,
        HttpClient httpClient)
    {
        _logger = logger;
        _httpClient = httpClient;
    }

    public async Task<Result<SettlementForPaymentAllocation[]>> Handle(
        GetAllocatableSettlementsForNewPaymentRequest request, 
        CancellationToken cancellationToken)
    {
        try
        {
            HttpResponseMessage response = await _httpClient.PostAsJsonAsync(
                "api/payments/get-allocatable-settlements-for-new-payment",
                request,
                cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                // The body is read as a whole Result object, but only its Payload is used
                // afterwards. Any status or error that object carries is not passed on to the
                // caller.
                Result<SettlementForPaymentAllocation[]> paymentAllocableSettlementsResponse =
                    await response.Content.ReadFromJsonAsync<Result<SettlementForPaymentAllocation[]>>(
                        cancellationToken);

                // A null Payload becomes an empty array, so the caller sees Success with zero
                // settlements instead of a null.
                return Result<SettlementForPaymentAllocation[]>.Success(
                    paymentAllocableSettlementsResponse.Payload
                    ?? []);
            }
            
            // Every non-2xx status yields the same Error, with no status code or message attached.
            return Result<SettlementForPaymentAllocation[]>.Error();
        }
        catch (Exception ex)
        {
            // JSON that cannot be read into the Result shape, network failures and cancelled calls
            // all land here. They are logged and then turned into Error.
            _logger.LogError(ex, "Error dispatching GetPaymentsRequest");
            return Result<SettlementForPaymentAllocation[]>.Error();
        }
    }
}
