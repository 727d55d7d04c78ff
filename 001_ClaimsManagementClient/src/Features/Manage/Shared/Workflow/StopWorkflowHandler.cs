/*
 * Stops the workflow of a claim or settlement by sending a PATCH with the request as JSON to a
 * route keyed by its id. The response body is ignored. A 2xx status gives success, while any other
 * status or a thrown exception gives an error, and only the exception is logged.
 */
using System.Net.Http.Json;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Manage.Shared.Workflow;
using MediatR;

namespace ClaimsManagement.Client.Features.Manage.Shared.Workflow;

public class StopWorkflowHandler(HttpClient httpClient, ILogger<StopWorkflowHandler> logger)
    : IRequestHandler<StopWorkflowRequest, Result>
{
    private readonly HttpClient _httpClient = httpClient;
    private readonly ILogger<StopWorkflowHandler> _logger = logger;

    public async Task<Result> Handle(StopWorkflowRequest request, CancellationToken cancellationToken)
    {
        try
        {
            HttpResponseMessage response =
                await _httpClient.PatchAsJsonAsync(StopWorkflowRequest.GetRoute(request.ClaimOrSettlementId.ToString()), request,
                    cancellationToken);
            return response.IsSuccessStatusCode is false
                ? Result.Error()
                : Result.Success();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error dispatching ContinueWorkflowHandler");
            return Result.Error();
        }
    }
}
