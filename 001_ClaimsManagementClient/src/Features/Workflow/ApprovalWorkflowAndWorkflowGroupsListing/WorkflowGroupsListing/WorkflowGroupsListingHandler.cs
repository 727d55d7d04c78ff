/*
 * Serves a MediatR request for workflow groups by posting it as JSON to the server's
 * api/workflow/groups endpoint and returning the server's deserialized Result. Failures come back
 * as an Error result instead of being thrown to the caller.
 */
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Workflow.ApprovalWorkflowAndWorkflowGroupsListing.WorkflowGroupsListing;
using MediatR;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;

namespace ClaimsManagement.Client.Features.Workflow.ApprovalWorkflowAndWorkflowGroupsListing.WorkflowGroupsListing;

public class WorkflowGroupsListingHandler : IRequestHandler<SearchWorkflowGroupsRequest, Result<SearchWorkflowGroupsRequest.WorkflowGroup[]>>
{
    private readonly ILogger<WorkflowGroupsListingHandler> _logger;
    private readonly HttpClient                            _httpClient;

    public WorkflowGroupsListingHandler(ILogger<WorkflowGroupsListingHandler> logger,
                                        HttpClient                            httpClient)
    {
        _logger     = logger;
        _httpClient = httpClient;
    }

    public async Task<Result<SearchWorkflowGroupsRequest.WorkflowGroup[]>> Handle(SearchWorkflowGroupsRequest request,
                                                                                  CancellationToken            cancellationToken)
    {
        try
        {
            // The whole request is serialized as the POST body, and the cancellation token covers
            // both sending and reading.
            var response = await _httpClient.PostAsJsonAsync("api/workflow/groups",
                                                             request,
                                                             cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                // A JSON null body deserializes to null here rather than to an Error result.
                return await response.Content.ReadFromJsonAsync<Result<SearchWorkflowGroupsRequest.WorkflowGroup[]>>(cancellationToken: cancellationToken);
            }

            // Non-success statuses give an Error without details, and the status code is not
            // logged.
            return Result<SearchWorkflowGroupsRequest.WorkflowGroup[]>.Error();
        }
        catch (Exception ex)
        {
            // Cancellation also lands here, so it is logged and returned as an Error.
            _logger.LogError(ex,
                             "Error dispatching GetWorkflowGroupsRequest");

            return Result<SearchWorkflowGroupsRequest.WorkflowGroup[]>.Error();
        }
    }
}
