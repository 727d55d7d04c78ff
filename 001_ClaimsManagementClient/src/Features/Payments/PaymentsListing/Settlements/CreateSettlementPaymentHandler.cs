/*
 * Sends a new settlement payment to the server as JSON and turns the response into a Result. That
 * Result carries either the new payment's Guid or a localized message for the user. Status codes
 * are mapped to messages here, so callers receive display text rather than HTTP details.
 */
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Payments.PaymentsListing.Settlements.CreatePayment;
using MediatR;
using Microsoft.Extensions.Logging;
using System.Net;
using System.Net.Http.Json;
using ClaimsManagement.Languages.Features.Payments;

namespace ClaimsManagement.Client.Features.Payments.PaymentsListing.Settlements;

public class CreateSettlementPaymentHandler : IRequestHandler<CreateSettlementPaymentRequest, Result<Guid, string>> 
{
    private HttpClient _httpClient;
    private ILogger<CreateSettlementPaymentHandler> _logger;

    public CreateSettlementPaymentHandler(
        HttpClient httpClient,
        ILogger<CreateSettlementPaymentHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<Result<Guid, string>> Handle(
        CreateSettlementPaymentRequest request, CancellationToken cancellationToken)
    {
        try
        {
            HttpResponseMessage response = await _httpClient.PostAsJsonAsync(
                "api/payments/create-settlement-payment", request, cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                // The success body is read as a single JSON Guid. If it cannot be parsed as one,
                // the exception goes to the catch block and the caller gets the generic save-error
                // message.
                return Result<Guid, string>.Success(
                    await response.Content.ReadFromJsonAsync<Guid>(cancellationToken));
            }
            
            // Only 409 Conflict gets the duplicate-reference message. Every other failing status,
            // such as 400 or 500, falls back to the generic save error.
            return Result<Guid, string>.Error((response.StatusCode == HttpStatusCode.Conflict) 
                ? Languages.Features.Payments.Payments.DuplicatePaymentReferenceNotification
                : Languages.Features.Payments.Payments.ErrorSavingPayment);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error dispatching CreateSettlementPaymentRequest");
            return Result<Guid, string>.Error(Languages.Features.Payments.Payments.ErrorSavingPayment);
        }
    }
}
