/*
 * Posts the request as JSON to the backend and turns the reply into a result holding an array of
 * existing claims. A successful reply with a null payload becomes a success with an empty array. A
 * non-success status, or any exception (which is logged), becomes an error result.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using ClaimsManagement.Shared;
using static ClaimsManagement.Shared.Features.Generate.GenerateClaim.GetExistingClaimsRequest;
using System.Net.Http.Json;
using ClaimsManagement.Shared.Features.Generate.GenerateClaim;

namespace ClaimsManagement.Client.Features.Generate.GenerateClaim;

public class GetExistingClaimsHandler : IRequestHandler<GetExistingClaimsRequest, Result<PreExistingClaim[]>>
{
    private HttpClient _httpClient;
    private ILogger<GetExistingClaimsHandler> _logger;

    public GetExistingClaimsHandler(HttpClient client, ILogger<GetExistingClaimsHandler> logger)
    {
        _httpClient = client;
        _logger = logger;
    }

    public async Task<Result<PreExistingClaim[]>> Handle(GetExistingClaimsRequest request, CancellationToken cancellationToken)
    {
        try
        {
            HttpResponseMessage apiResponse = await _httpClient.PostAsJsonAsync("api/check-latest-claims", request, cancellationToken);
            if (apiResponse.IsSuccessStatusCode)
            {
                Result<PreExistingClaim[]> result = await apiResponse.Content.ReadFromJsonAsync<Result<PreExistingClaim[]>>(cancellationToken);
                // Callers get an empty array rather than null when the backend returns nothing.
                if (result.Payload == null)
                {
                    return Result<PreExistingClaim[]>.Success(new PreExistingClaim[] { });
                }

                return Result<PreExistingClaim[]>.Success(result.Payload);
            }

            // The body of a non-success reply is not read, so the caller sees only a bare error.
            return Result<PreExistingClaim[]>.Error();
        }
        catch (Exception e)
        {
            // Cancellation also lands here, because OperationCanceledException is an Exception, so
            // it is logged and returned as an error instead of being rethrown.
            _logger.LogError(e, "Error dispatching GetExistingClaimsRequest");
            return Result<PreExistingClaim[]>.Error();
        }
    }
}
