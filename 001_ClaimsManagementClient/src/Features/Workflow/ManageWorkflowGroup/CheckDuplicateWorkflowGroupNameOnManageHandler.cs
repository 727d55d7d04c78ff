/*
 * A MediatR handler for the duplicate-name check. It posts the whole request as JSON to a fixed
 * endpoint and returns the server's Result<bool>. A non-success status and any exception both
 * become Result<bool>.Error(), and only exceptions are logged. Network failures, JSON errors and
 * cancellation all land in the catch, so callers never see them thrown.
 */
using System.Net.Http.Json;
using ClaimsManagement.Shared;
using Microsoft.Extensions.Logging;
using ClaimsManagement.Shared.Features.Workflow.ManageWorkflowGroup;
using MediatR;

namespace ClaimsManagement.Client.Features.Workflow.ManageWorkflowGroup;

public class CheckDuplicateWorkflowGroupNameOnManageHandler : IRequestHandler<CheckDuplicateWorkflowGroupNamesOnSaveRequest, Result<bool>>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<CheckDuplicateWorkflowGroupNameOnManageHandler> _logger;

    public CheckDuplicateWorkflowGroupNameOnManageHandler(HttpClient httpClient, ILogger<CheckDuplicateWorkflowGroupNameOnManageHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<Result<bool>> Handle(CheckDuplicateWorkflowGroupNamesOnSaveRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var response = await _httpClient.PostAsJsonAsync("api/workflow/groups/manage/check-duplicate-names", request, cancellationToken);
            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadFromJsonAsync<Result<bool>>(cancellationToken);
                // The server result is returned as is, so an error status from the server is kept.
                return result;
            }

            // No body is read here, so the server's own error details are dropped for non-success
            // status codes.
            return ClaimsManagement.Shared.Result<bool>.Error();
        }
        catch (Exception e)
        {
            // Exceptions are logged and then reduced to a plain error result.
            _logger.LogError(e, "Error dispatching CheckDuplicateWorkflowGroupNamesOnCreateRequest");

            return ClaimsManagement.Shared.Result<bool>.Error();
        }
    }
}
