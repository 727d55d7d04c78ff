/*
 * Searches workflow groups by a single term over HTTP and passes the server's Result, with its
 * group array, back to the MediatR caller. The route is built from the term alone.
 */
namespace ClaimsManagement.Client.Features.Workflow.ManageApprovalWorkflow;

using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Workflow.ManageApprovalWorkflow;
using MediatR;

public class SearchWorkflowGroupsHandler : IRequestHandler<SearchWorkflowGroupsRequest, Result<SearchWorkflowGroupsRequest.WorkflowGroup[]>>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<SearchWorkflowGroupsHandler> _logger;
    
    public SearchWorkflowGroupsHandler(HttpClient httpClient, ILogger<SearchWorkflowGroupsHandler> logger)
    {
        _logger = logger;
        _httpClient = httpClient;
    }

    public async Task<Result<SearchWorkflowGroupsRequest.WorkflowGroup[]>> Handle(SearchWorkflowGroupsRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // No local filtering or paging is done; whatever array the server puts in its Result
            // is the answer. A non-success status throws instead of returning.
            return await _httpClient.GetFromJsonAsync<Result<SearchWorkflowGroupsRequest.WorkflowGroup[]>>(SearchWorkflowGroupsRequest.GetRoute(request.SearchTerm), cancellationToken);
        }
        catch (Exception e)
        {
            // Status, parse and cancellation failures all collapse into the same empty error
            // Result, so callers cannot tell them apart.
            _logger.LogError(e, "Error dispatching SearchWorkflowGroupsHandler");
            return Result<SearchWorkflowGroupsRequest.WorkflowGroup[]>.Error();
        }
    }
}
