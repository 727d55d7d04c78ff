/*
 * Sends a delete for one approval workflow to the server over HTTP and reduces the outcome to a
 * plain success or error Result. The route is built from the workflow id as text.
 */
namespace ClaimsManagement.Client.Features.Workflow.ManageApprovalWorkflow;

using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Workflow.ManageApprovalWorkflow;
using MediatR;

public class DeleteApprovalWorkflowHandler : IRequestHandler<DeleteApprovalWorkflowRequest, Result>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<DeleteApprovalWorkflowHandler> _logger;
    
    public DeleteApprovalWorkflowHandler(HttpClient httpClient, ILogger<DeleteApprovalWorkflowHandler> logger)
    {
        _logger = logger;
        _httpClient = httpClient;
    }

    public async Task<Result> Handle(DeleteApprovalWorkflowRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // Only the status code decides the result; the response body is never read, so any
            // detail the server sends is dropped.
            HttpResponseMessage response = await _httpClient.DeleteAsync(DeleteApprovalWorkflowRequest.GetRoute(request.ApprovalWorkflowId.ToString()), cancellationToken);
            return response.IsSuccessStatusCode
                ? Result.Success()
                : Result.Error();
        }
        catch (Exception e)
        {
            // Every exception, including cancellation through the token, is logged and returned as
            // an error instead of being thrown.
            _logger.LogError(e, "Error dispatching DeleteApprovalWorkflowRequest");
            return Result.Error();
        }
    }
}
