/*
 * Asks the server to approve a draft workflow step with a JSON PUT of the request, on the route
 * built from the claim or settlement id, and returns a Result whose error holds a localised
 * message for display. A 409 Conflict becomes the message about missing lead collaborators,
 * without logging. Other non-success statuses and any exception are logged and return the generic
 * approval-failure message.
 */
using System.Net;
using System.Net.Http.Json;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Manage.Shared.Workflow;
using MediatR;
using Microsoft.Extensions.Logging;
using LanguageManageClaim = ClaimsManagement.Languages.Features.ManageClaim.ManageClaim;

namespace ClaimsManagement.Client.Features.Manage.Shared.Workflow;

public class ApproveDraftWorkflowStepHandler(
    HttpClient httpClient,
    ILogger<ApproveDraftWorkflowStepHandler> logger)
    : IRequestHandler<ApproveDraftWorkflowStepRequest, Result<bool, string>>
{
    public async Task<Result<bool, string>> Handle(ApproveDraftWorkflowStepRequest request,
        CancellationToken cancellationToken)
    {
        try
        {
            var response = await httpClient.PutAsJsonAsync(
                ApproveDraftWorkflowStepRequest.GetRoute(request.ClaimOrSettlementId.ToString()), request,
                cancellationToken);

            // This is checked before IsSuccessStatusCode so a conflict gets its own message; it is
            // the only failure path that is not logged.
            if (response.StatusCode == HttpStatusCode.Conflict)
            {
               return Result<bool, string>.Error(LanguageManageClaim.ErrorApprovingWhenNoLeadCollaborators);
            }
            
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
        logger.LogError(e, "Error dispatching ApproveDraftWorkflowRequest");
        return result!;
    }

    private Result<bool, string> Log(Result<bool, string> result)
    {
        logger.LogError("Error dispatching ApproveDraftWorkflowRequest");
        return result!;
    }
}
