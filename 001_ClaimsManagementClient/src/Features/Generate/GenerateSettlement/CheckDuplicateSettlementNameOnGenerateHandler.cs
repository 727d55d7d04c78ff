/*
 * Asks the server whether settlement names in a generate request are duplicated by posting the
 * request as JSON, then returns the server's Result<bool> to the MediatR caller. A non-success
 * status gives Result<bool>.Error without logging. Any exception, cancellation included, is logged
 * and also becomes Error.
 */
using System.Net.Http.Json;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Generate.GenerateSettlement;
using MediatR;
using Microsoft.Extensions.Logging;

namespace ClaimsManagement.Client.Features.Generate.GenerateSettlement;

public class CheckDuplicateSettlementNameOnGenerateHandler(HttpClient httpClient, ILogger<CheckDuplicateSettlementNameOnGenerateHandler> logger) : IRequestHandler<CheckDuplicateSettlementNamesOnGenerateRequest, Result<bool>>
{
    private HttpClient _httpClient = httpClient;
    private ILogger<CheckDuplicateSettlementNameOnGenerateHandler> _logger = logger;

    public async Task<Result<bool>> Handle(CheckDuplicateSettlementNamesOnGenerateRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // The relative path resolves against the injected client's BaseAddress, and the whole
            // request object is sent as the JSON body.
            var response = await _httpClient.PostAsJsonAsync(
            "api/check-duplicate-settlement-names-on-generate",
            request, cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadFromJsonAsync<Result<bool>>(cancellationToken);

                // The server's result is returned as is, its own status included. If the body is
                // null, reading it throws and the catch returns Error.
                return result;
            }

            // The body of an error response is never read, so any details the server sent are lost
            // here.
            return Result<bool>.Error();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error dispatching CheckDuplicateSettlementNamesOnGenerateRequest");
            return Result<bool>.Error();
        }
    }
}
