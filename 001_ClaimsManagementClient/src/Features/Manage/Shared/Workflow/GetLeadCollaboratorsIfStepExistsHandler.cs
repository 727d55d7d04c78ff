/*
 * Fetches the lead collaborators of a claim or settlement's workflow step, filtered by a search
 * term, with a GET. The JSON is deserialized directly into a Result, so the server decides success
 * or error and the handler passes it on unchanged. GetFromJsonAsync throws on a non-success status
 * or bad JSON; the handler logs that exception and maps it to an error.
 */
using System.Net.Http.Json;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Manage.Shared.Workflow;
using MediatR;

namespace ClaimsManagement.Client.Features.Manage.Shared.Workflow;

public class GetLeadCollaboratorsIfStepExistsHandler(HttpClient httpClient, ILogger<GetLeadCollaboratorsIfStepExistsHandler> logger) : IRequestHandler<GetLeadCollaboratorsIfStepExistsRequest, Result<GetLeadCollaboratorsIfStepExistsRequest.WorkflowDetails>>
{
    private readonly HttpClient _httpClient = httpClient;
    private readonly ILogger<GetLeadCollaboratorsIfStepExistsHandler> _logger = logger;

    public async Task<Result<GetLeadCollaboratorsIfStepExistsRequest.WorkflowDetails>> Handle(GetLeadCollaboratorsIfStepExistsRequest request, CancellationToken cancellationToken)
    {
        try
        {
            string url = GetLeadCollaboratorsIfStepExistsRequest.GetRoute(request.ClaimOrSettlementId.ToString(), request.SearchTerm);
            return await _httpClient.GetFromJsonAsync<Result<GetLeadCollaboratorsIfStepExistsRequest.WorkflowDetails>>(url, cancellationToken);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error dispatching GetLeadCollaboratorsIfStepExistsRequest");
            return Result<GetLeadCollaboratorsIfStepExistsRequest.WorkflowDetails>.Error();
        }
    }
}
