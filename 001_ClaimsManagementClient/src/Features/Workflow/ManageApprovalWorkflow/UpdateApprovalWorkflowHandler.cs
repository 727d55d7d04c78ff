/*
 * Saves changes to an approval workflow with an HTTP PUT and reduces the outcome to a plain
 * success or error Result. The workflow id goes into the route as text.
 */
namespace ClaimsManagement.Client.Features.Workflow.ManageApprovalWorkflow;

using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Workflow.ManageApprovalWorkflow;
using MediatR;

public class UpdateApprovalWorkflowHandler : IRequestHandler<UpdateApprovalWorkflowRequest, Result>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<UpdateApprovalWorkflowHandler> _logger;
    
    public UpdateApprovalWorkflowHandler(HttpClient httpClient, ILogger<UpdateApprovalWorkflowHandler> logger)
    {
        _logger = logger;
        _httpClient = httpClient;
    }

    public async Task<Result> Handle(UpdateApprovalWorkflowRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // The whole request object, including its id, is serialized as the JSON body. Only the
            // status code is checked afterwards, and the response body is ignored.
            HttpResponseMessage response = await _httpClient.PutAsJsonAsync(UpdateApprovalWorkflowRequest.GetRoute(request.ApprovalWorkflowId.ToString()), request, cancellationToken);
            return response.IsSuccessStatusCode
                ? Result.Success()
                : Result.Error();
        }
        catch (Exception e)
        {
            // Network failures, serialization errors and cancellation are logged and returned as
            // an error instead of being thrown.
            _logger.LogError(e, "Error dispatching UpdateApprovalWorkflowHandler");
            return Result.Error();
        }
    }
}
