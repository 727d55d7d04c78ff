/*
 * Mediator handler that posts a SaveSettlementRequest as JSON to api/save-settlement, resolved
 * against the HttpClient base address, and reports only success or failure.
 */
using System.Net.Http.Json;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Manage.ManageSettlement;

namespace ClaimsManagement.Client.Features.Manage.ManageSettlement;

public class SaveSettlementHandler : IRequestHandler<SaveSettlementRequest, Result>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<SaveSettlementHandler> _logger;

    public SaveSettlementHandler(HttpClient httpClient, ILogger<SaveSettlementHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<Result> Handle(SaveSettlementRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var response = await _httpClient.PostAsJsonAsync("api/save-settlement", request, cancellationToken);
            // The Result carries no message, so callers cannot tell an HTTP error status from a
            // thrown exception.
            return response.IsSuccessStatusCode ? Result.Success() : Result.Error();
        }
        catch (Exception e)
        {
            // Exceptions, including cancellation, are logged here and become a plain error Result.
            _logger.LogError(
                e,
                "Error dispatching SaveSettlementRequest");
            return Result.Error();
        }
    }
}
