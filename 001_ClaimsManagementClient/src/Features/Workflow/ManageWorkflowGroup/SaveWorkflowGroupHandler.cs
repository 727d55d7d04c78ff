/*
 * Sends a workflow-group save to the server as a JSON PUT and turns the outcome into a
 * Result<Guid> for MediatR callers. The whole request object is the body, and its WorkflowGroupId
 * picks the route. Failures of any kind come back as Result.Error rather than as an exception.
 */
using System.Net.Http.Json;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Workflow.ManageWorkflowGroup;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;

namespace ClaimsManagement.Client.Features.Workflow.ManageWorkflowGroup
{
    public class SaveWorkflowGroupHandler : IRequestHandler<SaveWorkflowGroupRequest, Result<Guid>>
    {
        private readonly HttpClient _httpClient;
        private readonly ILogger<SaveWorkflowGroupHandler> _logger;

        public SaveWorkflowGroupHandler(
            HttpClient httpClient,
            ILogger<SaveWorkflowGroupHandler> logger)
        {
            _httpClient = httpClient;
            _logger = logger;
        }

        public async Task<Result<Guid>> Handle(
            SaveWorkflowGroupRequest request,
            CancellationToken cancellationToken) 
        {
            try
            {
                var result =
                    await _httpClient.PutAsJsonAsync(
                        $"{SaveWorkflowGroupRequest.GetRoute(request.WorkflowGroupId.ToString())}",
                        request, cancellationToken);
                // Only a 2xx status reads the body; any other status yields Error without looking
                // at the response content.
                if (result.IsSuccessStatusCode)
                {
                    Result<Guid> payloadResult = await result.Content.ReadFromJsonAsync<Result<Guid>>(cancellationToken);
                    // Keeps just the server's Payload and wraps it in a new Success; a null body
                    // would throw here and land in the catch.
                    return Result<Guid>.Success(payloadResult.Payload);
                }
                else
                {
                    return Result<Guid>.Error();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error dispatching CreateWorkflowGroupRequest");
                return Result<Guid>.Error();
            }
        }
    }
}
