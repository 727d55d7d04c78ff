/*
 * Posts a settlement generation request to the server as JSON and returns the generated ids as a
 * Result<List<Guid>>. On a success status it builds a new Success result from the payload, so the
 * server's own status is not passed on. A non-success status gives Error, and so does any
 * exception, which is also logged.
 */
using System.Net.Http.Json;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Generate.GenerateSettlement;
using MediatR;
using Microsoft.Extensions.Logging;

namespace ClaimsManagement.Client.Features.Generate.GenerateSettlement;

public class GenerateSettlementsHandler(HttpClient httpClient, ILogger<GenerateSettlementsHandler> logger) : IRequestHandler<GenerateSettlementsRequest, Result<List<Guid>>>
{
    private HttpClient _httpClient = httpClient;
    private ILogger<GenerateSettlementsHandler> _logger = logger;

    public async Task<Result<List<Guid>>> Handle(GenerateSettlementsRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var response = await _httpClient.PostAsJsonAsync(
            "api/generate-settlements",
            request, cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadFromJsonAsync<Result<List<Guid>>>(cancellationToken);

                // A null payload becomes an empty list. A null result throws on dereference, and
                // the catch then returns Error.
                if (result!.Payload != null)
                    return Result<List<Guid>>.Success(result!.Payload);

                else
                    return Result<List<Guid>>.Success([]);
            }

            return Result<List<Guid>>.Error();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error dispatching GenerateSettlementsRequest");
            return Result<List<Guid>>.Error();
        }
    }
}
