/*
 * Sends a request to allocate a payment to a settlement to the server as a JSON POST. It reduces
 * the outcome to a bare success or error Result, and any response body is ignored.
 */
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Payments.PaymentsListing.Settlements.SettlementPaymentAllocation;
using MediatR;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;

namespace ClaimsManagement.Client.Features.Payments.PaymentsListing.Settlements;

public class AttachPaymentToSettlementHandler : IRequestHandler<AllocatePaymentToSettlementRequest, Result>
{
    private ILogger<AttachPaymentToSettlementHandler> _logger;
    private HttpClient _httpClient;

    public AttachPaymentToSettlementHandler(
        ILogger<AttachPaymentToSettlementHandler> logger,
        HttpClient httpClient)
    {
        _logger = logger;
        _httpClient = httpClient;
    }

    public async Task<Result> Handle(
        AllocatePaymentToSettlementRequest request, CancellationToken cancellationToken)
    {
        try
        {
            HttpResponseMessage response = await _httpClient.PostAsJsonAsync(
                "api/payments/allocate-payment-to-settlement", request, cancellationToken);
            
            // Any 2xx status counts as success. Every other status, such as 404 or 409, becomes
            // the same Error with no detail for the caller.
            return response.IsSuccessStatusCode ? Result.Success() : Result.Error();
        }
        catch (Exception ex)
        {
            // Network failures and cancellation of the token both end up here, so a cancelled call
            // is logged and reported as an error rather than rethrown.
            _logger.LogError(ex, "Error dispatching AllocatePaymentToSettlementRequest");
            return Result.Error();
        }
    }
}
