/*
 * Mediator handler that asks the server to mark a settlement as posted. It sends the whole request
 * as JSON in a PATCH to the route built from the settlement id, and turns the outcome into a
 * Result holding true on success or a localized error message otherwise.
 */
using Microsoft.Extensions.Logging;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Manage.ManageSettlement;
using ClaimsManagement.Languages.Features.ManageClaim;
using System.Net.Http.Json;

namespace ClaimsManagement.Client.Features.Manage.ManageSettlement;

using ManageClaim = ClaimsManagement.Languages.Features.ManageClaim.ManageClaim;

public class MarkSettlementAsPostedHandler : IRequestHandler<MarkSettlementAsPostedRequest, Result<bool, string>>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<MarkSettlementAsPostedHandler> _logger;

    public MarkSettlementAsPostedHandler(HttpClient httpClient, ILogger<MarkSettlementAsPostedHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<Result<bool, string>> Handle(MarkSettlementAsPostedRequest request, CancellationToken ct)
    {
        try
        {
            var response = await _httpClient.PatchAsJsonAsync(MarkSettlementAsPostedRequest.GetRoute(request.SettlementId.ToString()), request, ct);

            // Any 2xx status counts as success; the response body is never read.
            if (response.IsSuccessStatusCode)
            {
                return Result<bool, string>.Success(true);
            }

            // A non-success status is logged without its status code and maps to the same message
            // as a thrown exception.
            _logger.LogError("Error dispatching MarkSettlementAsPostedRequest");
            return Result<bool, string>.Error(ManageClaim.ErrorMarkingSettlementAsPosted);
        }
        catch (Exception e)
        {
            // Network failures and cancellation through ct both land here, so callers get an error
            // Result instead of an exception.
            _logger.LogError(e, "Error dispatching MarkSettlementAsPostedRequest");
            return Result<bool, string>.Error(ManageClaim.ErrorMarkingSettlementAsPosted);
        }
    }
}
