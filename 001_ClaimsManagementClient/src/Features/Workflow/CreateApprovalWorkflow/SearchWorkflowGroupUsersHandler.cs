/*
 * Answers a MediatR search for a workflow group's users by sending an HTTP GET to the route built
 * from the group id and search term, then reading the JSON body as a Result of users. Any
 * exception is logged and returned as an error Result.
 */
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Workflow.CreateApprovalWorkflow;
using MediatR;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;

namespace ClaimsManagement.Client.Features.Workflow.CreateApprovalWorkflow;

public class SearchWorkflowGroupUsersHandler(HttpClient httpClient, ILogger<SearchWorkflowGroupUsersHandler> logger) : IRequestHandler<SearchWorkflowGroupUsersRequest, Result<SearchWorkflowGroupUsersRequest.User[]>>
{
    private readonly HttpClient _httpClient = httpClient;
    private readonly ILogger<SearchWorkflowGroupUsersHandler> _logger = logger;

    public async Task<Result<SearchWorkflowGroupUsersRequest.User[]>> Handle(SearchWorkflowGroupUsersRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // A non-success status code makes GetFromJsonAsync throw, so it also ends in the catch
            // below.
            return await _httpClient.GetFromJsonAsync<Result<SearchWorkflowGroupUsersRequest.User[]>>(SearchWorkflowGroupUsersRequest.GetRoute(request.WorkflowGroupId.ToString(), request.SearchTerm), cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error dispatching SearchWorkflowGroupUsersHandler");
            // Callers get this error Result, and the exception details stay only in the log.
            return Result<SearchWorkflowGroupUsersRequest.User[]>.Error();
        }
    }
}
