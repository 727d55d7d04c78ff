/*
 * Reverses the subscribe call by sending a GET to the unsubscribe route for the lower-cased claim
 * id. Any 2xx status counts as success and every other status as an error. A thrown exception is
 * logged and becomes an error Result rather than propagating.
 */
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Manage.Shared.Subscribe;
using MediatR;

namespace ClaimsManagement.Client.Features.Manage.Shared.Subscribe;

public class UnsubscribeFromClaimOrSettlementHandler(
    HttpClient httpClient,
    ILogger<UnsubscribeFromClaimOrSettlementHandler> logger) : IRequestHandler<UnsubscribeFromClaimOrSettlementRequest, Result>
{
    private readonly HttpClient _httpClient = httpClient;
    private readonly ILogger<UnsubscribeFromClaimOrSettlementHandler> _logger = logger;

    public async Task<Result> Handle(UnsubscribeFromClaimOrSettlementRequest request,
        CancellationToken cancellationToken)
    {
        try
        {
            string url = UnsubscribeFromClaimOrSettlementRequest.GetRoute(request.ClaimId.ToString().ToLower());
            HttpResponseMessage response = await _httpClient.GetAsync(url, cancellationToken);
            // The response body is never read, so only the status code decides the result.
            return response.IsSuccessStatusCode ? Result.Success() : Result.Error();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error dispatching UnsubscribeFromClaimOrSettlementRequest");
            return Result.Error();
        }
    }
}
