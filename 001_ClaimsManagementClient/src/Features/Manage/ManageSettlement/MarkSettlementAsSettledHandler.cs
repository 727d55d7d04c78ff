/*
 * Mediator handler that asks the server to mark a settlement as settled. It PATCHes the request as
 * JSON to the route built from the settlement id and reports the outcome as a Result holding true
 * on success or a localized error message otherwise.
 */
using Microsoft.Extensions.Logging;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Manage.ManageSettlement;
using ClaimsManagement.Languages.Features.ManageClaim;
using System.Net.Http.Json;

namespace ClaimsManagement.Client.Features.Manage.ManageSettlement;

using ManageClaim = ClaimsManagement.Languages.Features.ManageClaim.ManageClaim;

public class MarkSettlementAsSettledHandler : IRequestHandler<MarkSettlementAsSettledRequest, Result<bool, string>>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<MarkSettlementAsSettledHandler> _logger;

    public MarkSettlementAsSettledHandler(HttpClient httpClient, ILogger<MarkSettlementAsSettledHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<Result<bool, string>> Handle(MarkSettlementAsSettledRequest request, CancellationToken ct)
    {
        try
        {
            var response = await _httpClient.PatchAsJsonAsync(MarkSettlementAsSettledRequest.GetRoute(request.SettlementId.ToString()), request, ct);

            // Success is judged only by a 2xx status; nothing is read from the response body.
            if (response.IsSuccessStatusCode)
            {
                return Result<bool, string>.Success(true);
            }

            // The log entry omits the status code, and the caller gets the same message as for an
            // exception.
            _logger.LogError("Error dispatching MarkSettlementAsSettledRequest");
            return Result<bool, string>.Error(ManageClaim.ErrorMarkingSettlementAsSettled);
        }
        catch (Exception e)
        {
            // Catching Exception also covers cancellation through ct, which is reported as an
            // ordinary error Result.
            _logger.LogError(e, "Error dispatching MarkSettlementAsSettledRequest");
            return Result<bool, string>.Error(ManageClaim.ErrorMarkingSettlementAsSettled);
        }
    }
}
