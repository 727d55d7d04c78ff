/*
 * Saves settings by PUTting the request as JSON to the same settings-hierarchy endpoint that the
 * read handler POSTs to, and returns the Guid the server sends back inside its Result. A failed
 * status code or any exception gives an Error result instead of throwing, and exceptions are
 * logged first.
 */
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.SettingsHierarchy;
using MediatR;

namespace ClaimsManagement.Client.Features.SettingsHierarchy;

public class SaveSettingsHandler : IRequestHandler<SaveSettingsRequest, Result<Guid>>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<SaveSettingsHandler> _logger;

    public SaveSettingsHandler(HttpClient httpClient, ILogger<SaveSettingsHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<Result<Guid>> Handle(SaveSettingsRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var httpResult = await _httpClient.PutAsJsonAsync($"api/settings-hierarchy", request, cancellationToken);
            if (httpResult.IsSuccessStatusCode)
            {
                // Only the Guid Payload from the server's Result is kept and rewrapped as a new
                // Success.
                return Result<Guid>.Success((await httpResult.Content.ReadFromJsonAsync<Result<Guid>>(cancellationToken)).Payload);
            }
            else
            {
                return Result<Guid>.Error();
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error dispatching SaveSettingsRequest");
            return Result<Guid>.Error();
        }

    }
}
