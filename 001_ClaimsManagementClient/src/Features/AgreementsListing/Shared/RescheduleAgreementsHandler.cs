/*
 * Sends an agreements reschedule request as a JSON PATCH and maps the reply to a VoidResult whose
 * error value is a localized message ready to show. Any success status gives success, 403
 * Forbidden gives a permissions message, and every other status or exception gives a generic
 * rescheduling error.
 */
using System.Net.Http.Json;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.AgreementsListing.Shared;
using MediatR;

namespace ClaimsManagement.Client.Features.AgreementsListing.Shared;

public class RescheduleAgreementsHandler(HttpClient httpClient, ILogger<RescheduleAgreementsHandler> logger) 
    : IRequestHandler<RescheduleAgreementsRequest, VoidResult<string>>
{
    private HttpClient _httpClient = httpClient;
    private ILogger<RescheduleAgreementsHandler> _logger = logger;

    public async Task<VoidResult<string>> Handle(RescheduleAgreementsRequest request, CancellationToken ct)
    {
        try
        {
            var response = await _httpClient.PatchAsJsonAsync("api/reschedule-agreements", request, ct);

            if (response.IsSuccessStatusCode)
            {
                return VoidResult<string>.Success();
            }

            if(response.StatusCode == System.Net.HttpStatusCode.Forbidden)
            {
                return VoidResult<string>.Error(Languages.General.Shared.BulkActionsPermissionError);
            }

            // Only this generic path and the exception path log; a 403 returns without logging.
            _logger.LogError("Error dispatching RescheduleAgreementsRequest");
            return VoidResult<string>.Error(Languages.Features.AgreementsListing.AgreementsListing.ErrorReschedulingAgreements);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error dispatching RescheduleAgreementsRequest");
            return VoidResult<string>.Error(Languages.Features.AgreementsListing.AgreementsListing.ErrorReschedulingAgreements);
        }
    }
}
