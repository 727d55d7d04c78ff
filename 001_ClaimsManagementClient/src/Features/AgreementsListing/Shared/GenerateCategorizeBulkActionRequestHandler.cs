/*
 * Posts a GenerateCategorizeBulkActionRequest as JSON and returns the id of the created bulk
 * action as a Result<Guid>. A non-success status or any exception becomes an error Result.
 */
using System.Net.Http.Json;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.AgreementsListing.Shared;
using MediatR;

namespace ClaimsManagement.Client.Features.AgreementsListing.Shared;

public class GenerateCategorizeBulkActionRequestHandler(HttpClient httpClient, ILogger<GenerateCategorizeBulkActionRequestHandler> logger) 
    : IRequestHandler<GenerateCategorizeBulkActionRequest, Result<Guid>>
{
    private readonly HttpClient _httpClient = httpClient;
    private readonly ILogger<GenerateCategorizeBulkActionRequestHandler> _logger = logger;

    public async Task<Result<Guid>> Handle(GenerateCategorizeBulkActionRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var response = await _httpClient.PostAsJsonAsync("api/generate-bulk-action-request", request, cancellationToken);
            
            if(response.IsSuccessStatusCode)
            {
                var bulkActionResult = await response.Content.ReadFromJsonAsync<Result<Guid>>(cancellationToken: cancellationToken);
                // Unlike the status check, the server's Result is not returned as is. Its Payload
                // is rewrapped as a success, and a null body raises an exception that the catch
                // turns into an error.
                return Result<Guid>.Success(bulkActionResult!.Payload);
            }

            return Result<Guid>.Error();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error dispatching GenerateBulkActionRequest");
            return Result<Guid>.Error();
        }
    }
}
