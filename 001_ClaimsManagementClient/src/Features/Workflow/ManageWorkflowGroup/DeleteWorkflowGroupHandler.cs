/*
 * A MediatR handler that deletes a workflow group by sending HTTP DELETE to the route built from
 * the group id. Any success status, for example 204, gives Result.Success(). Every other status
 * gives Result.Error(), and no response body is read. Exceptions, including cancellation, are
 * logged and also become Result.Error().
 */
using ClaimsManagement.Shared;
using Microsoft.Extensions.Logging;
using MediatR;
using ClaimsManagement.Shared.Features.Workflow.ManageWorkflowGroup;
using System.Text.Json;

namespace ClaimsManagement.Client.Features.Workflow.ManageWorkflowGroup;

public class DeleteWorkflowGroupHandler : IRequestHandler<DeleteWorkflowGroupRequest, Result>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<DeleteWorkflowGroupHandler> _logger;

    public DeleteWorkflowGroupHandler(HttpClient httpClient, ILogger<DeleteWorkflowGroupHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<Result> Handle(DeleteWorkflowGroupRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var route = DeleteWorkflowGroupRequest.GetRoute(request.WorkflowGroupId.ToString());
            var response = await _httpClient.DeleteAsync(route, cancellationToken);

            return response.IsSuccessStatusCode ? Result.Success() : Result.Error();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error dispatching DeleteWorkflowGroupRequest");

            return ClaimsManagement.Shared.Result.Error();
        }
    }
}
