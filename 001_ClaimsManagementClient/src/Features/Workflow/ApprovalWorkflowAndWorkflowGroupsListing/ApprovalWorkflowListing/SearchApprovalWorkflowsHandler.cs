/*
 * Sends a search request for approval workflows to the server as a JSON POST and turns the reply
 * into a Result carrying an array of workflows. On a successful status the body is read as the
 * Result the server sent. A non-success status or any thrown exception, including cancellation,
 * becomes an error Result, so callers get no exception from this handler.
 */
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Workflow.ApprovalWorkflowAndWorkflowGroupsListing.ApprovalWorkflowListing;
using MediatR;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;

namespace ClaimsManagement.Client.Features.Workflow.ApprovalWorkflowAndWorkflowGroupsListing.ApprovalWorkflowListing
{
    public class SearchApprovalWorkflowsHandler : IRequestHandler<SearchApprovalWorkflowsRequest, Result<SearchApprovalWorkflowsRequest.ApprovalWorkflow[]>>
    {
        private readonly ILogger<SearchApprovalWorkflowsHandler> _logger;
        private readonly HttpClient _httpClient;

        public SearchApprovalWorkflowsHandler(ILogger<SearchApprovalWorkflowsHandler> logger, HttpClient httpClient)
        {
            _logger = logger;
            _httpClient = httpClient;
        }

        public async Task<Result<SearchApprovalWorkflowsRequest.ApprovalWorkflow[]>> Handle(SearchApprovalWorkflowsRequest request, CancellationToken cancellationToken)
        {
            Result<SearchApprovalWorkflowsRequest.ApprovalWorkflow[]> result;

            try
            {
                // The whole request object becomes the POST body, so every search field it carries
                // reaches the server unchanged.
                var httpResponse = await _httpClient.PostAsJsonAsync("api/workflows/approval-workflows", request, cancellationToken);

                if (httpResponse.IsSuccessStatusCode)
                {
                    result = await httpResponse.Content.ReadFromJsonAsync<Result<SearchApprovalWorkflowsRequest.ApprovalWorkflow[]>>(cancellationToken: cancellationToken);
                }
                else
                {
                    // The response body is not read on failure, so any error detail the server
                    // sent is dropped.
                    result = Result<SearchApprovalWorkflowsRequest.ApprovalWorkflow[]>.Error();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error dispatching GetApprovalWorkflowsRequest");
                result = Result<SearchApprovalWorkflowsRequest.ApprovalWorkflow[]>.Error();
            }

            return result;
        }
    }
}
