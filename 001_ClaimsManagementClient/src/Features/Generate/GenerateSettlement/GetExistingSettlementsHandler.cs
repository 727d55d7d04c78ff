/*
 * Looks up settlements that already exist for a request by posting it as JSON to the server, and
 * returns them as a Result of PreExistingSettlement array. On a success status it builds a new
 * Success result from the payload, so the server's own status is not carried over. A failed status
 * gives Error, and so does any exception, which is also logged.
 */
using System;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Generate.GenerateSettlement;
using MediatR;
using Microsoft.Extensions.Logging;

namespace ClaimsManagement.Client.Features.Generate.GenerateSettlement;

public class GetExistingSettlementsHandler(HttpClient client, ILogger<GetExistingSettlementsHandler> logger) : IRequestHandler<GetExistingSettlementsRequest, Result<GetExistingSettlementsRequest.PreExistingSettlement[]>>
{
    private HttpClient _client = client;
    private ILogger<GetExistingSettlementsHandler> _logger = logger;

    public async Task<Result<GetExistingSettlementsRequest.PreExistingSettlement[]>> Handle(GetExistingSettlementsRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var response = await _client.PostAsJsonAsync("api/check-latest-settlement", request, cancellationToken);
            
            // Error responses return at once, without reading or parsing their body.
            if (!response.IsSuccessStatusCode)
            {
                return Result<GetExistingSettlementsRequest.PreExistingSettlement[]>.Error();
            }
            
            var result = await response.Content.ReadFromJsonAsync<Result<GetExistingSettlementsRequest.PreExistingSettlement[]>>(cancellationToken);
            
            // A null payload becomes an empty array. A null result throws on dereference, and the
            // catch then returns Error.
            return result!.Payload != null ? Result<GetExistingSettlementsRequest.PreExistingSettlement[]>.Success(result!.Payload) : Result<GetExistingSettlementsRequest.PreExistingSettlement[]>.Success([]);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error dispatching GetExistingSettlementsRequest");
            return Result<GetExistingSettlementsRequest.PreExistingSettlement[]>.Error();
        }
    }
}
