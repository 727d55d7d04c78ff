/*
 * Sends a settings query to the server by POSTing the request as JSON to the settings-hierarchy
 * endpoint, and returns a Result holding settings with their inherited values. Non-success status
 * codes and thrown exceptions both become an Error result, and exceptions are also logged, so
 * MediatR callers receive failures as values instead of exceptions.
 */
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.SettingsHierarchy;
using MediatR;

namespace ClaimsManagement.Client.Features.SettingsHierarchy;

public class GetSettingsHandler : IRequestHandler<GetSettingsRequest, Result<GetSettingsRequest.SettingsWithInheritedValues>>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<GetSettingsHandler> _logger;

    public GetSettingsHandler(HttpClient httpClient, ILogger<GetSettingsHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<Result<GetSettingsRequest.SettingsWithInheritedValues>> Handle(GetSettingsRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var httpResult = await _httpClient.PostAsJsonAsync($"api/settings-hierarchy", request, cancellationToken);
            if (httpResult.IsSuccessStatusCode)
            {
                // The body is read as the server's own Result wrapper; only its Payload is kept
                // and rewrapped as a new Success, so any other field of the server's Result is
                // dropped.
                return Result<GetSettingsRequest.SettingsWithInheritedValues>.Success((await httpResult.Content.ReadFromJsonAsync<Result<GetSettingsRequest.SettingsWithInheritedValues>>(cancellationToken)).Payload);
            }
            else
            {
                return Result<GetSettingsRequest.SettingsWithInheritedValues>.Error();
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error dispatching GetSettingsRequest");
            return Result<GetSettingsRequest.SettingsWithInheritedValues>.Error();
        }
    }
}
