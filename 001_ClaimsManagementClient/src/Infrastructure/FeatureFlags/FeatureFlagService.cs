/*
 * Asks the server whether a named feature flag is on. It sends a GET with the URL-encoded name in
 * the query string. A non-success status, a JSON null body or any exception gives false, and
 * exceptions are also logged with the flag name.
 */
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;
using System.Web;

namespace ClaimsManagement.Client.Infrastructure.FeatureFlags;

public class FeatureFlagService : IFeatureFlagService
{
    private readonly ILogger<FeatureFlagService> _logger;
    private readonly HttpClient _httpClient;

    public FeatureFlagService(ILogger<FeatureFlagService> logger, HttpClient httpClient)
    {
        _logger = logger;
        _httpClient = httpClient;
    }

    public async Task<bool> IsEnabled(string feature)
    {
        try
        {
            // Encoding keeps characters such as spaces or & in the name from breaking the query
            // string.
            var encodedFeature = HttpUtility.UrlEncode(feature);
            var route = $"api/feature-flags?feature={encodedFeature}";
            var response = await _httpClient.GetAsync(route);

            if (!response.IsSuccessStatusCode)
            {
                return false;
            }

            // Reading the body as bool? lets a JSON null fall back to false instead of failing.
            var result = await response.Content.ReadFromJsonAsync<bool?>();

            return result ?? false;

        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error retrieving feature flag value for the flag {FeatureFlag}", feature);

            return false;
        }
    }
}
