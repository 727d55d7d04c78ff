/*
 * Sends a MediatR workflow-group search to the server as a GET on a route built from the search
 * term and returns the deserialized Result of matching groups, or Result.Error on any failure.
 */
using System.Net.Http.Json;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Workflow.CreateApprovalWorkflow;
using MediatR;
using Microsoft.Extensions.Logging;

namespace ClaimsManagement.Client.Features.Workflow.CreateApprovalWorkflow;

public class SearchWorkflowGroupsHandler : IRequestHandler<SearchWorkflowGroupsRequest, Result<SearchWorkflowGroupsRequest.WorkflowGroup[]>>
{
	private readonly HttpClient _httpClient;

	private readonly ILogger<SearchWorkflowGroupsHandler> _logger;

	public SearchWorkflowGroupsHandler(HttpClient httpClient, ILogger<SearchWorkflowGroupsHandler> logger)
	{
		_httpClient = httpClient;
		_logger = logger;
	}

	public async Task<Result<SearchWorkflowGroupsRequest.WorkflowGroup[]>> Handle(SearchWorkflowGroupsRequest request, CancellationToken cancellationToken)
	{
		try
		{
			// GetFromJsonAsync throws on a non-success status code, so HTTP failures reach the
			// catch below along with network and JSON errors.
			return (await _httpClient.GetFromJsonAsync<Result<SearchWorkflowGroupsRequest.WorkflowGroup[]>>(SearchWorkflowGroupsRequest.GetRoute(request.SearchTerm), cancellationToken))!;
		}
		catch (Exception exc)
		{
			_logger.LogError(exc, "Error dispatching SearchWorkflowGroupsHandler");
			return Result<SearchWorkflowGroupsRequest.WorkflowGroup[]>.Error();
		}
	}
}
