/*
 * Approves the open workflow step of a claim or settlement by sending a PUT with the whole request
 * as JSON to a route keyed by its id. Success yields true. A non-success status and a thrown
 * exception both log an error and return the same localized ManageClaim failure text, so the
 * caller can show it as it stands.
 */
using System.Net.Http.Json;
using ClaimsManagement.Languages.Features.ManageClaim;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Manage.Shared.Workflow;
using MediatR;

namespace ClaimsManagement.Client.Features.Manage.Shared.Workflow;

using ManageClaim = ClaimsManagement.Languages.Features.ManageClaim.ManageClaim;

public class ApproveOpenWorkflowStepHandler(HttpClient httpClient, ILogger<ApproveOpenWorkflowStepHandler> logger) :
    IRequestHandler<
        ApproveOpenWorkflowStepRequest,
        Result<bool, string>>
{
    private readonly HttpClient _httpClient = httpClient;
    private readonly ILogger<ApproveOpenWorkflowStepHandler> _logger = logger;

    public async Task<Result<bool, string>> Handle(ApproveOpenWorkflowStepRequest request,
        CancellationToken cancellationToken)
    {
        try
        {
            // The id goes into the route, and the request also goes as the JSON body.
            HttpResponseMessage response =
                await _httpClient.PutAsJsonAsync(ApproveOpenWorkflowStepRequest.GetRoute(request.ClaimOrSettlementId.ToString()),
                    request, cancellationToken);
            if (response.IsSuccessStatusCode)
            {
                return Result<bool, string>.Success(true);
            }

            // This path has no exception to attach, so only the message is logged.
            _logger.LogError("Error dispatching ApproveOpenWorkflowRequest");
            return Result<bool, string>.Error(
                ManageClaim.UnableToApproveClaimOrSettlement
            );
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error dispatching ApproveOpenWorkflowRequest");
            return Result<bool, string>.Error(
                ManageClaim.UnableToApproveClaimOrSettlement
            );
        }
    }
}
