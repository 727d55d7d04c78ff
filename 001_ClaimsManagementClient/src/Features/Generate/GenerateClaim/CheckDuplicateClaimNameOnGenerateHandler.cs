using MediatR;
using Microsoft.Extensions.Logging;
using ClaimsManagement.Shared;
using System.Net.Http.Json;
using ClaimsManagement.Shared.Features.Generate.GenerateClaim;

namespace ClaimsManagement.Client.Features.Generate.GenerateClaim;

/// <summary>
/// Posts the whole request as JSON and maps the backend's outcome to Result&lt;bool&gt;.
/// </summary>
public class CheckDuplicateClaimNameOnGenerateHandler : IRequestHandler<CheckDuplicateClaimNamesOnGenerateRequest, Result<bool>>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<CheckDuplicateClaimNameOnGenerateHandler> _logger;

    /// <summary>
    /// Inject the dependencies we need
    /// </summary>
    /// <param name="httpClient"></param>
    /// <param name="logger"></param>
    public CheckDuplicateClaimNameOnGenerateHandler(HttpClient httpClient,
        ILogger<CheckDuplicateClaimNameOnGenerateHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    /// <summary>
    /// Call the backend to check the claim names to be generated for duplicates.
    /// Return the backend's answer, or an error if the call failed
    /// </summary>
    /// <param name="request">CheckDuplicateClaimNamesOnGenerateRequest</param>
    /// <param name="cancellationToken"></param>
    /// <returns>the flag returned by the backend</returns>
    public async Task<Result<bool>> Handle(CheckDuplicateClaimNamesOnGenerateRequest request, CancellationToken cancellationToken)
    {
        // Network, deserialization and cancellation exceptions all end in the catch below, so
        // callers get an Error result instead of an exception.
        try
        {
            var apiResponse = await _httpClient.PostAsJsonAsync("api/check-duplicate-names-on-generate", request, cancellationToken);
            if (apiResponse.IsSuccessStatusCode)
            {
                var result = await apiResponse.Content.ReadFromJsonAsync<Result<bool>>(cancellationToken);
                // The backend's result is returned as is, so its status is kept.
                return result;
            }

            // A non-success status code is not logged; only thrown exceptions reach the logger.
            return Result<bool>.Error();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error dispatching CheckDuplicateClaimNameOnGenerateHandler");
            return Result<bool>.Error();
        }
    }
}
