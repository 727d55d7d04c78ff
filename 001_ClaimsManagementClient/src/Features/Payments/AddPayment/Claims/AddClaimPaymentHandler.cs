/*
 * Sends a new claim payment to the server as a JSON PUT and turns the reply into a Result that
 * holds either the saved payment's Guid or a message to show the user. On a success status the
 * server's own Result is read back and only its Payload is rewrapped. A 409 Conflict becomes a
 * duplicate-reference notice. Every other failing status, and any exception thrown while sending
 * or reading, becomes the generic save-error message, and exceptions are also logged.
 */
using MediatR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System.Net;
using System.Net.Http.Json;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Payments.AddPayment.Claims;
 

namespace ClaimsManagement.Client.Features.Payments.AddPayment.Claims;

using ClaimsManagement.Languages.Features.Payments;

public class AddClaimPaymentHandler : IRequestHandler<AddClaimPaymentRequest, Result<Guid, string>>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<AddClaimPaymentHandler> _logger;

    public AddClaimPaymentHandler(HttpClient httpClient, ILogger<AddClaimPaymentHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<Result<Guid, string>> Handle(AddClaimPaymentRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // The whole request object is serialized as the body; the cancellation token is passed
            // on, so a cancelled call throws and ends up in the catch below.
            var response = await _httpClient.PutAsJsonAsync("api/payments/add-claim-payment", request, cancellationToken);
            if (response.IsSuccessStatusCode)
            {
                // If the body cannot be deserialized, the exception is caught below and the
                // generic save-error result is returned.
                var result = await response.Content.ReadFromJsonAsync<Result<Guid, string>>(cancellationToken)!;
                return Result<Guid, string>.Success(result.Payload);
            }

            // Example: a 409 for reference "ABC" yields the duplicate notice with "ABC" formatted
            // into it, while a 400 or 500 yields ErrorSavingPayment.
            var message = response.StatusCode == HttpStatusCode.Conflict
                ? string.Format(Payments.DuplicatePaymentReferenceNotification, request.Payment.PaymentReference)
                : Payments.ErrorSavingPayment;

            return Result<Guid, string>.Error(message);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"Error dispatching {nameof(AddClaimPaymentRequest)}");
            return Result<Guid, string>.Error(Payments.ErrorSavingPayment);
        }
    }
}
