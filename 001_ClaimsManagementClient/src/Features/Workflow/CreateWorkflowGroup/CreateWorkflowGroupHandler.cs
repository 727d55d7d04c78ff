/*
 * Two MediatR handlers post workflow-group requests to the server as JSON and unwrap the JSON
 * Result body of a successful response. CreateWorkflowGroupHandler builds a new success Result
 * from the returned Guid, while SearchUsersHandler passes the server's Result<User[]> back
 * unchanged. Both turn non-success statuses and caught exceptions into Error(), and only
 * exceptions are logged.
 */
using System.Net.Http.Json;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Workflow.CreateWorkflowGroup;
using MediatR;
using User = ClaimsManagement.Shared.Features.Workflow.CreateWorkflowGroup.SearchUsersRequest.User;

namespace ClaimsManagement.Client.Features.Workflow.CreateWorkflowGroup;

public class CreateWorkflowGroupHandler(HttpClient httpClient, ILogger<CreateWorkflowGroupHandler> logger) 
    : IRequestHandler<CreateWorkflowGroupRequest, Result<Guid>>
{
    private readonly HttpClient _httpClient = httpClient;
    private readonly ILogger<CreateWorkflowGroupHandler> _logger = logger;
    
    public async Task<Result<Guid>> Handle(CreateWorkflowGroupRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var httpResponse = await _httpClient.PostAsJsonAsync("api/workflow/groups/create", request, cancellationToken);
            if (httpResponse.IsSuccessStatusCode)
            {
                var response = await httpResponse.Content.ReadFromJsonAsync<Result<Guid>>(cancellationToken: cancellationToken);
                // Only Payload is kept in a new success Result; a null body makes this dereference
                // throw, and the catch turns that into Error().
                return Result<Guid>.Success(response!.Payload);
            }

            return Result<Guid>.Error();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"Error dispatching {nameof(CreateWorkflowGroupRequest)}");
            return Result<Guid>.Error();
        }
    }
}

public class SearchUsersHandler(HttpClient httpClient, ILogger<SearchUsersHandler> logger) 
    : IRequestHandler<SearchUsersRequest, Result<User[]>>
{
    private readonly HttpClient _httpClient = httpClient;
    private readonly ILogger<SearchUsersHandler> _logger = logger;
    
    public async Task<Result<User[]>> Handle(SearchUsersRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var httpResponse = await _httpClient.PostAsJsonAsync("api/workflow/groups/create/users", request, cancellationToken);
            if (httpResponse.IsSuccessStatusCode)
            {
                var response = await httpResponse.Content.ReadFromJsonAsync<Result<User[]>>(cancellationToken: cancellationToken);
                // Unlike the create handler, the server's Result is returned unchanged, including
                // its status.
                return response!;
            }

            // A non-2xx status gives Error without logging, the same as in the create handler.
            return Result<User[]>.Error();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error dispatching GetUsersForTenantRequest");
            return Result<User[]>.Error();
        }
    }
}
