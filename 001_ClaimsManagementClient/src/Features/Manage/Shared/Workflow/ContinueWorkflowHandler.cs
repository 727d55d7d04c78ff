/*
 * Advances the workflow of a claim or settlement by sending a PATCH with the request as JSON to a
 * route keyed by its id. It then reads the resulting Comment from the response body. A failed
 * status, a JSON null body and any exception all produce an error Result. Only a deserialized
 * Comment counts as success.
 */
using System.Net.Http.Json;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Manage.Shared.Workflow;
using MediatR;

namespace ClaimsManagement.Client.Features.Manage.Shared.Workflow;

public class ContinueWorkflowHandler : IRequestHandler<ContinueWorkflowRequest, Result<Comment>>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<ContinueWorkflowHandler> _logger;

    public ContinueWorkflowHandler(HttpClient httpClient, ILogger<ContinueWorkflowHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<Result<Comment>> Handle(ContinueWorkflowRequest request, CancellationToken cancellationToken)
    {
        try
        {
            HttpResponseMessage response =
                await _httpClient.PatchAsJsonAsync(
                    ContinueWorkflowRequest.GetRoute(request.ClaimOrSettlementId.ToString()),
                    request,
                    cancellationToken);

            if (response.IsSuccessStatusCode is false)
            {
                return Result<Comment>.Error();
            }

            // ReadFromJsonAsync returns null when the body is the JSON literal null, and that case
            // is treated as failure below.
            Comment? entity = await response.Content.ReadFromJsonAsync<Comment>(cancellationToken);
            return entity is null
                ? Result<Comment>.Error()
                : Result<Comment>.Success(entity);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error dispatching ContinueWorkflowHandler");
            return Result<Comment>.Error();
        }
    }
}
