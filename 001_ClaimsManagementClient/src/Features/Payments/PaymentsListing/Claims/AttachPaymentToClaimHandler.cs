/*
 * Sends a payment-to-claim allocation request to the server as a JSON POST and reduces the outcome
 * to a plain Result, so MediatR callers never see HTTP details or exceptions.
 */
namespace ClaimsManagement.Client.Features.Payments.PaymentsListing.Claims;

using System.Net.Http.Json;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Payments.PaymentsListing.Claims.ClaimPaymentAllocation;
using MediatR;
using Microsoft.Extensions.Logging;

public class
    AttachPaymentToClaimHandler : IRequestHandler<AllocatePaymentToClaimRequest, ClaimsManagement.Shared.Result>
{
    private ILogger<AttachPaymentToClaimHandler> logger;
    private HttpClient httpClient;

    public AttachPaymentToClaimHandler(ILogger<AttachPaymentToClaimHandler> logger, HttpClient httpClient)
    {
        this.logger = logger;
        this.httpClient = httpClient;
    }

    public async Task<ClaimsManagement.Shared.Result> Handle(AllocatePaymentToClaimRequest request,
        CancellationToken cancellationToken)
    {
        try
        {
            HttpResponseMessage response =
                await this.httpClient.PostAsJsonAsync("api/payments/allocate-payment-to-claim", request,
                    cancellationToken);
            // Only the status code matters here: any response body is ignored, and every non-2xx
            // status becomes the same Error.
            return response.IsSuccessStatusCode
                ? ClaimsManagement.Shared.Result.Success()
                : ClaimsManagement.Shared.Result.Error();
        }
        catch (Exception e)
        {
            // Network failures, a relative URI with no base address, and cancellation all end up
            // here, so cancellation is logged and returned as Error rather than thrown.
            this.logger.LogError(e, "Error dispatching AllocatePaymentToClaimRequest");
            return ClaimsManagement.Shared.Result.Error();
        }
    }
}
