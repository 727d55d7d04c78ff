/*
 * Sends an agreements schedule request as a JSON PATCH and maps the reply to a VoidResult carrying
 * a localized error message. Any success status gives success, 403 Forbidden gives a permissions
 * message, and every other status or exception gives a generic scheduling error.
 */
using System.Net.Http.Json;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.AgreementsListing.Shared;
using MediatR;

namespace ClaimsManagement.Client.Features.AgreementsListing.Shared;

public class ScheduleAgreementsHandler(HttpClient httpClient, ILogger<ScheduleAgreementsHandler> logger) 
    : IRequestHandler<ScheduleAgreementsRequest, VoidResult<string>>
{
    private HttpClient _httpClient = httpClient;
    private ILogger<ScheduleAgreementsHandler> _logger = logger;

    public async Task<VoidResult<string>> Handle(ScheduleAgreementsRequest request, CancellationToken ct)
    {
        try
        {
            var response = await _httpClient.PatchAsJsonAsync("api/schedule-agreements", request, ct);

            if (response.IsSuccessStatusCode)
            {
                return VoidResult<string>.Success();
            }

            // Forbidden is checked before the generic fallback, so a permission refusal gets its
            // own message and is not logged.
            if(response.StatusCode == System.Net.HttpStatusCode.Forbidden)
            {
                return VoidResult<string>.Error(Languages.General.Shared.BulkActionsPermissionError);
            }

            _logger.LogError("Error dispatching ScheduleAgreementsRequest");
            return VoidResult<string>.Error(Languages.Features.AgreementsListing.AgreementsListing.ErrorSchedulingAgreements);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error dispatching ScheduleAgreementsRequest");
            return VoidResult<string>.Error(Languages.Features.AgreementsListing.AgreementsListing.ErrorSchedulingAgreements);
        }
    }
}
