/*
 * Posts a new claim payment to the server and returns either the Guid the server assigns or a
 * user-facing message. The message depends on the failure: a 409 Conflict maps to the
 * duplicate-payment-reference text, and every other failed status, as well as any exception, maps
 * to the general save-error text.
 */
namespace ClaimsManagement.Client.Features.Payments.PaymentsListing.Claims;

using System.Net;
using System.Net.Http.Json;
using ClaimsManagement.Languages.Features.Payments;
using MediatR;
using Microsoft.Extensions.Logging;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Payments.PaymentsListing.Claims.CreatePayment;

public class CreateClaimPaymentHandler : IRequestHandler<CreateClaimPaymentRequest, Result<Guid, string>>
{
    private HttpClient httpClient;
    private ILogger<CreateClaimPaymentHandler> logger;

    public CreateClaimPaymentHandler(HttpClient httpClient, ILogger<CreateClaimPaymentHandler> logger)
    {
        this.httpClient = httpClient;
        this.logger = logger;
    }

    public async Task<Result<Guid, string>> Handle(CreateClaimPaymentRequest request,
        CancellationToken cancellationToken)
    {
        try
        {
            //invoke api and serialize to byte stream
            HttpResponseMessage response =
                await this.httpClient.PostAsJsonAsync("api/payments/create-claim-payment", request,
                    cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                // A 2xx body must be a JSON Guid. If it cannot be read as one, the exception goes
                // to the catch below and yields ErrorSavingPayment.
                Guid paymentId = await response.Content.ReadFromJsonAsync<Guid>(cancellationToken: cancellationToken);
                return Result<Guid, string>.Success(paymentId);
            }

            // For example, a 409 response gives Error(DuplicatePaymentReferenceNotification),
            // while a 400 or 500 gives Error(ErrorSavingPayment).
            string errorResponse =
                response.StatusCode == HttpStatusCode.Conflict
                    ? Payments.DuplicatePaymentReferenceNotification
                    : Payments.ErrorSavingPayment;

            return Result<Guid, string>.Error(errorResponse);
        }
        catch (Exception exception)
        {
            this.logger.LogError(exception, "Error dispatching CreateClaimPaymentRequest");
            return Result<Guid, string>.Error(Payments.ErrorSavingPayment);
        }
    }
}
