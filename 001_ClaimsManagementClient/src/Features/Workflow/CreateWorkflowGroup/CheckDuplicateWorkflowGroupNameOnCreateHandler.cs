/*
 * Posts a duplicate-name check for a new workflow group to the server as JSON and returns the
 * server's Result<bool> from a successful response. Any non-success status or thrown exception is
 * turned into Result<bool>.Error(), and only exceptions are logged.
 */
using System.Net.Http.Json;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Workflow.CreateWorkflowGroup;
using MediatR;

namespace ClaimsManagement.Client.Features.Workflow.CreateWorkflowGroup;

public class CheckDuplicateWorkflowGroupNameOnCreateHandler(HttpClient httpClient,
    ILogger<CheckDuplicateWorkflowGroupNameOnCreateHandler> logger) 
    : IRequestHandler<CheckDuplicateWorkflowGroupNamesOnCreateRequest, Result<bool>>
{
    private readonly HttpClient _httpClient = httpClient;
    private readonly ILogger<CheckDuplicateWorkflowGroupNameOnCreateHandler> _logger = logger;
    
    public async Task<Result<bool>> Handle(CheckDuplicateWorkflowGroupNamesOnCreateRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var response = await _httpClient.PostAsJsonAsync("api/workflow/groups/check-duplicate-names-on-create", request, cancellationToken);
            // Only a 2xx status reads the body; any other status returns a plain error without
            // logging, so the caller cannot tell a server rejection from a failed call.
            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadFromJsonAsync<Result<bool>>(cancellationToken: cancellationToken);
                // A null body makes reading it throw, so the catch below turns it into a logged
                // error; otherwise the server's result is returned as is.
                return result;
            }

            return Result<bool>.Error();
        }
        catch (Exception ex)
        {
            // Failures in sending, reading or cancellation all land here, so a cancelled call also
            // returns Error rather than throwing.
            _logger.LogError(ex, $"Error dispatching {nameof(CheckDuplicateWorkflowGroupNamesOnCreateRequest)}");
            return Result<bool>.Error();
        }
    }
}
