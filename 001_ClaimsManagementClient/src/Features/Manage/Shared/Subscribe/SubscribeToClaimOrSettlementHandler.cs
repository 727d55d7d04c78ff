/*
 * Asks the server to subscribe to a claim or settlement by sending a GET to a route built from the
 * claim id, and reduces the outcome to a plain success or error Result. Any exception, including
 * cancellation, is logged and turned into an error, so it never reaches the caller.
 */
using System.Net.Http.Json;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Manage.Shared.Subscribe;
using MediatR;

namespace ClaimsManagement.Client.Features.Manage.Shared.Subscribe;

public class SubscribeToClaimOrSettlementHandler(
    HttpClient httpClient,
    ILogger<SubscribeToClaimOrSettlementHandler> logger) : IRequestHandler<SubscribeToClaimOrSettlementRequest, Result>
{
    private readonly HttpClient _httpClient = httpClient;
    private readonly ILogger<SubscribeToClaimOrSettlementHandler> _logger = logger;

    public async Task<Result> Handle(SubscribeToClaimOrSettlementRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // The id text is lower-cased before it goes into the route, so the URL segment is
            // lower case whatever ToString returns.
            string url = SubscribeToClaimOrSettlementRequest.GetRoute(
                request.ClaimId.ToString().ToLower()
                );
            HttpResponseMessage response = await _httpClient.GetAsync(url, cancellationToken);
            return response.IsSuccessStatusCode
                ? Result.Success()
                : Result.Error();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error dispatching SubscribeToClaimOrSettlementRequest");
            return Result.Error();
        }
    }
}
