/*
 * Sends an adjustment to the server as a JSON PATCH of the whole request, on the route built from
 * the claim or settlement id, and reduces the outcome to a plain Result. Any non-success status
 * and any thrown exception, cancellation included, is logged and returned as Result.Error(), so
 * callers see only success or failure.
 */
using System.Net.Http.Json;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Manage.Shared.Workflow;
using MediatR;
using Microsoft.Extensions.Logging;

namespace ClaimsManagement.Client.Features.Manage.Shared.Workflow;

public class AdjustClaimOrSettlementHandler(HttpClient httpClient, ILogger<AdjustClaimOrSettlementHandler> logger)
    : IRequestHandler<AdjustClaimOrSettlementRequest, Result>
{
    public async Task<Result> Handle(AdjustClaimOrSettlementRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var response = await httpClient.PatchAsJsonAsync(AdjustClaimOrSettlementRequest.GetRoute(request.ClaimOrSettlementId.ToString()), request, cancellationToken);
            return response.IsSuccessStatusCode 
                ? Result.Success() 
                : Log(Result.Error());
        }
        catch (Exception e)
        {
            return Log(Result.Error(), e);
        }
    }

    /// <summary>
    /// Both Log overloads return their argument, so each failure path can log and return in a
    /// single expression.
    /// </summary>
    private Result Log(Result result, Exception e)
    {
        logger.LogError(e, "Error dispatching AdjustClaimOrSettlementRequest");
        return result!;
    }

    private Result Log(Result result)
    {
        logger.LogError("Error dispatching AdjustClaimOrSettlementRequest");
        return result!;
    }
}
