/*
 * Saves the chosen lead collaborators of a claim or settlement by sending a PATCH with the request
 * as JSON to a fixed route with no id in the URL. Any id travels only in the body. A 2xx status is
 * success. Other statuses and exceptions give an error, and only the exception is logged.
 */
using System.Net.Http.Json;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Manage.Shared.Workflow;
using MediatR;

namespace ClaimsManagement.Client.Features.Manage.Shared.Workflow;

public class SaveLeadCollaboratorOnClaimOrSettlementHandler(HttpClient httpClient, ILogger<SaveLeadCollaboratorOnClaimOrSettlementHandler> logger) : IRequestHandler<SaveLeadCollaboratorsOnClaimOrSettlementRequest, Result>
{
    private readonly HttpClient _httpClient = httpClient;
    private readonly ILogger<SaveLeadCollaboratorOnClaimOrSettlementHandler> _logger = logger;

    public async Task<Result> Handle(SaveLeadCollaboratorsOnClaimOrSettlementRequest request, CancellationToken cancellationToken)
    {
        try
        {
            HttpResponseMessage response = await _httpClient.PatchAsJsonAsync("api/save-lead-collaborators", request, cancellationToken);
            return response.IsSuccessStatusCode ? Result.Success() : Result.Error();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error dispatching SaveLeadCollaboratorsOnClaimOrSettlementRequest");
            return Result.Error();
        }
    }
}
