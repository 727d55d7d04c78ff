/*
 * Fetches one approval workflow as JSON and returns the server's own Result unchanged. The route
 * is built from the workflow id as text. Any failure becomes an empty error Result.
 */
namespace ClaimsManagement.Client.Features.Workflow.ManageApprovalWorkflow;

using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Workflow.ManageApprovalWorkflow;
using MediatR;

public class GetApprovalWorkflowHandler : IRequestHandler<GetApprovalWorkflowRequest, Result<GetApprovalWorkflowRequest.ApprovalWorkflow>>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<GetApprovalWorkflowHandler> _logger;
    
    public GetApprovalWorkflowHandler(HttpClient httpClient, ILogger<GetApprovalWorkflowHandler> logger)
    {
        _logger = logger;
        _httpClient = httpClient;
    }

    public async Task<Result<GetApprovalWorkflowRequest.ApprovalWorkflow>> Handle(GetApprovalWorkflowRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // GetFromJsonAsync throws on a non-success status or on a body that cannot be
            // deserialized. Both cases reach the catch block, so an error Result here can mean
            // transport, HTTP or parsing trouble.
            return await _httpClient.GetFromJsonAsync<Result<GetApprovalWorkflowRequest.ApprovalWorkflow>>(GetApprovalWorkflowRequest.GetRoute(request.ApprovalWorkflowId.ToString()), cancellationToken);
        }
        catch (Exception e)
        {
            // Cancellation is also caught here, so the caller sees an error rather than an
            // exception.
            _logger.LogError(e, "Error dispatching GetApprovalWorkflowHandler");
            return Result<GetApprovalWorkflowRequest.ApprovalWorkflow>.Error();
        }
    }
}
