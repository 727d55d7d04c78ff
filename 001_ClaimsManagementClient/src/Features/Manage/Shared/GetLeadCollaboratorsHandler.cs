/*
 * Fetches the lead collaborators for a claim or settlement over HTTP and returns the server's
 * Result unchanged, turning any thrown failure into an error Result.
 */
using System.Net.Http.Json;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Manage.Shared.Workflow;

namespace ClaimsManagement.Client.Features.Manage.Shared;

public class GetLeadCollaboratorsHandler : IRequestHandler<GetLeadCollaboratorsRequest, Result<GetLeadCollaboratorsRequest.CollaboratorModel[]>>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<GetLeadCollaboratorsHandler> _logger;
    
    public GetLeadCollaboratorsHandler(HttpClient httpClient, ILogger<GetLeadCollaboratorsHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<Result<GetLeadCollaboratorsRequest.CollaboratorModel[]>> Handle(GetLeadCollaboratorsRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // The id is turned into text because the route builder takes it as a string, together
            // with the search term.
            var claimOrSettlementId = request.ClaimOrSettlementId.ToString();
            var route = GetLeadCollaboratorsRequest.GetRoute(claimOrSettlementId, request.SearchTerm);

            // A non-success status code makes GetFromJsonAsync throw, so it reaches the catch
            // below.
            return await _httpClient.GetFromJsonAsync<Result<GetLeadCollaboratorsRequest.CollaboratorModel[]>>(route, cancellationToken);
        }
        catch (Exception ex)
        {
            // A cancelled call also lands here, so it is logged and returned as an error instead
            // of being rethrown.
            _logger.LogError(ex, "Error dispatching GetLeadCollaboratorsIfStepExistsRequest");
            return Result<GetLeadCollaboratorsRequest.CollaboratorModel[]>.Error();
        }
    }
}
