/*
 * A MediatR handler that fetches one workflow group by id and returns the server's
 * Result<WorkflowGroup> as it was deserialized. GetFromJsonAsync throws on a non-success status.
 * Because of that, HTTP errors reach the catch together with network and JSON failures. Every one
 * of these is logged and returned as Result<WorkflowGroup>.Error(), unlike the delete handler,
 * which checks the status itself.
 */
using System.Net.Http.Json;
using ClaimsManagement.Shared;
using Microsoft.Extensions.Logging;
using MediatR;
using ClaimsManagement.Shared.Features.Workflow.ManageWorkflowGroup;
using static ClaimsManagement.Shared.Features.Workflow.ManageWorkflowGroup.GetWorkflowGroupRequest;
using WorkflowGroup = ClaimsManagement.Shared.Features.Workflow.ManageWorkflowGroup.GetWorkflowGroupRequest.WorkflowGroup;

namespace ClaimsManagement.Client.Features.Workflow.ManageWorkflowGroup;

public class GetWorkflowGroupHandler : IRequestHandler<GetWorkflowGroupRequest, Result<WorkflowGroup>>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<GetWorkflowGroupHandler> _logger;

    public GetWorkflowGroupHandler(HttpClient httpClient, ILogger<GetWorkflowGroupHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }
    
    public async Task<Result<WorkflowGroup>> Handle(GetWorkflowGroupRequest request, CancellationToken cancellationToken)
    {
        try
        {
            string route = GetWorkflowGroupRequest.GetRoute(request.WorkflowGroupId.ToString());
            // A non-success status throws HttpRequestException here, so no separate status check
            // is needed.
            Result<WorkflowGroup> result = await _httpClient.GetFromJsonAsync<Result<WorkflowGroup>>(route, cancellationToken);
            return result;
            
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error dispatching GetWorkflowGroupRequest");
            
            return ClaimsManagement.Shared.Result<WorkflowGroup>.Error(); 
        }    
    }
}
