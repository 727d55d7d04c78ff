/*
 * Answers a GetDimensionsForGranularityRequest by calling "api/get-dimensions" and returning a map
 * of string keys to string values. The request's fields are not read, so every request gets the
 * same list. A success status has its JSON body read. Another status or any thrown exception gives
 * an error Result.
 */
using System.Net.Http.Json;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.SettingsHierarchy;
using MediatR;
using Microsoft.Extensions.Logging;

namespace ClaimsManagement.Client.Features.SettingsHierarchy;

public class GetDimensionsHandler : IRequestHandler<GetDimensionsForGranularityRequest, Result<Dictionary<string, string>>>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<GetDimensionsHandler> _logger;

    public GetDimensionsHandler(HttpClient httpClient, ILogger<GetDimensionsHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<Result<Dictionary<string, string>>> Handle(GetDimensionsForGranularityRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var response = await _httpClient.GetAsync("api/get-dimensions", cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadFromJsonAsync<Result<Dictionary<string, string>>>(cancellationToken: cancellationToken);
                // The Payload is rewrapped as a new success whatever the server Result says. A
                // null body makes result.Payload throw, and the catch logs that and returns an
                // error.
                return Result<Dictionary<string, string>>.Success(result.Payload);
            }

            return Result<Dictionary<string, string>>.Error();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error dispatching GetDimensionsForGranularityRequest");
            return Result<Dictionary<string, string>>.Error();
        }
    }
}
