using MediatR;
using Microsoft.Extensions.Logging;
using ClaimsManagement.Shared;
using System.Net.Http.Json;
using ClaimsManagement.Shared.Features.Generate.GenerateClaim;

namespace ClaimsManagement.Client.Features.Generate.GenerateClaim;

/// <summary>
/// Returns the ids of the generated claims, or Error when the call fails.
/// </summary>
public class GenerateClaimsHandler : IRequestHandler<GenerateClaimsRequest, Result<List<Guid>>>
{
    private HttpClient _httpClient;
    private ILogger<GenerateClaimsHandler> _logger;

    /// <summary>
    /// Inject the dependencies we need
    /// </summary>
    /// <param name="httpClient"></param>
    /// <param name="logger"></param>
    public GenerateClaimsHandler(HttpClient httpClient, ILogger<GenerateClaimsHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    /// <summary>
    /// Call the backend to generate set of claims.  Return a list of Guids if generated
    /// or an empty list if nothing was generated
    /// </summary>
    /// <param name="request">GenerateClaimsRequest</param>
    /// <param name="cancellationToken"></param>
    /// <returns>list of Guids, can be empty if nothing created</returns>
    public async Task<Result<List<Guid>>> Handle(GenerateClaimsRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // The request is sent as JSON, and the backend decides how many claims to create.
            var apiResponse = await _httpClient.PostAsJsonAsync("api/generate-claims", request, cancellationToken);
            if (apiResponse.IsSuccessStatusCode)
            {
                var result = await apiResponse.Content.ReadFromJsonAsync<Result<List<Guid>>>(cancellationToken);
                // A null payload on a successful response becomes an empty list, so a success
                // result never carries a null list.
                if (result.Payload == null)
                {
                    return Result<List<Guid>>.Success(new List<Guid>());
                }

                return Result<List<Guid>>.Success(result.Payload);
            }

            // A non-success status yields Error with no payload, which callers can tell apart from
            // an empty successful list.
            return Result<List<Guid>>.Error();
        }
        catch (Exception e)
        {
            // Cancellation is caught here too, so a cancelled generation is logged and reported as
            // a failure rather than thrown.
            _logger.LogError(e, "Error dispatching GenerateClaimsRequest");
            return Result<List<Guid>>.Error();
        }
    }
}
