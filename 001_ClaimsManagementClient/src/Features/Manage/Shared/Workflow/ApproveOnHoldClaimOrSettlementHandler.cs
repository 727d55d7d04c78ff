/*
 * Approves an on-hold claim or settlement with a JSON PUT of the whole request, on the route built
 * from its id. A success status yields Success(true). Any other status or any exception is logged
 * and returned as an error carrying the localised approval-failure message, the same text the
 * draft approval handler uses.
 */
using System.Net.Http.Json;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Manage.Shared.Workflow;
using MediatR;
using Microsoft.Extensions.Logging;
using LanguageManageClaim = ClaimsManagement.Languages.Features.ManageClaim.ManageClaim;

namespace ClaimsManagement.Client.Features.Manage.Shared.Workflow;

public class ApproveOnHoldClaimOrSettlementHandler(
    HttpClient httpClient,
    ILogger<ApproveOnHoldClaimOrSettlementHandler> logger)
    : IRequestHandler<ApproveOnHoldClaimOrSettlementRequest, Result<bool, string>>
{
    public async Task<Result<bool, string>> Handle(ApproveOnHoldClaimOrSettlementRequest request,
        CancellationToken cancellationToken)
    {
        try
        {
            var response =
                await httpClient.PutAsJsonAsync(
                    ApproveOnHoldClaimOrSettlementRequest.GetRoute(request.ClaimOrSettlementId.ToString()), request,
                    cancellationToken);
            // No status code gets its own message here, so a 409 falls into the generic error,
            // unlike draft approval.
            return response.IsSuccessStatusCode
                ? Result<bool, string>.Success(true)
                : Log(Result<bool, string>.Error(LanguageManageClaim.UnableToApproveClaimOrSettlement));
        }
        catch (Exception e)
        {
            return Log(Result<bool, string>.Error(LanguageManageClaim.UnableToApproveClaimOrSettlement), e);
        }
    }

    /// <summary>
    /// Returns the given result after logging, so each failure path stays a single expression.
    /// </summary>
    private Result<bool, string> Log(Result<bool, string> result, Exception e)
    {
        logger.LogError(e, "Error dispatching ApproveOnHoldClaimOrSettlementRequest");
        return result!;
    }

    private Result<bool, string> Log(Result<bool, string> result)
    {
        logger.LogError("Error dispatching ApproveOnHoldClaimOrSettlementRequest");
        return result!;
    }
}
