/*
 * Searches the users of one workflow group over HTTP. The route carries both the group id and the
 * search term, and the server's Result with its user array is passed back as received.
 */
namespace ClaimsManagement.Client.Features.Workflow.ManageApprovalWorkflow;

using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Workflow.ManageApprovalWorkflow;
using MediatR;

public class SearchWorkflowGroupUsersHandler : IRequestHandler<SearchWorkflowGroupUsersRequest, Result<SearchWorkflowGroupUsersRequest.User[]>>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<SearchWorkflowGroupUsersHandler> _logger;
    
    public SearchWorkflowGroupUsersHandler(HttpClient httpClient, ILogger<SearchWorkflowGroupUsersHandler> logger)
    {
        _logger = logger;
        _httpClient = httpClient;
    }

    public async Task<Result<SearchWorkflowGroupUsersRequest.User[]>> Handle(SearchWorkflowGroupUsersRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // The server's Result is returned as-is, so a failure it reports keeps its own form.
            // Only exceptions turn into a fresh error Result.
            return await _httpClient.GetFromJsonAsync<Result<SearchWorkflowGroupUsersRequest.User[]>>(SearchWorkflowGroupUsersRequest.GetRoute(request.WorkflowGroupId.ToString(), request.SearchTerm), cancellationToken);
        }
        catch (Exception e)
        {
            // A non-success status and malformed JSON both throw from GetFromJsonAsync and land
            // here. So does cancellation.
            _logger.LogError(e, "Error dispatching SearchWorkflowGroupUsersHandler");
            return Result<SearchWorkflowGroupUsersRequest.User[]>.Error();
        }
    }
}
