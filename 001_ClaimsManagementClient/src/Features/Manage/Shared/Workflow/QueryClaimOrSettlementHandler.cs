/*
 * Raises a query on a claim or settlement by sending a PATCH with the request as JSON to a route
 * keyed by its id. The server answers with the resulting comment. A non-success status, a JSON
 * null body and any exception each end in an error Result. Otherwise the deserialized comment is
 * returned as success.
 */
using System.Net.Http.Json;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Manage.Shared.Workflow;
using MediatR;

namespace ClaimsManagement.Client.Features.Manage.Shared.Workflow;

public class QueryClaimOrSettlementHandler(
    HttpClient httpClient,
    ILogger<QueryClaimOrSettlementHandler> logger)
    : IRequestHandler<QueryClaimOrSettlementRequest, Result<QueryClaimOrSettlementRequest.Comment>
    >
{
    private readonly HttpClient _httpClient = httpClient;
    private readonly ILogger<QueryClaimOrSettlementHandler> _logger = logger;

    public async Task<Result<QueryClaimOrSettlementRequest.Comment>> Handle(
        QueryClaimOrSettlementRequest request,
        CancellationToken cancellationToken)
    {

        try
        {
            HttpResponseMessage response =
                await _httpClient.PatchAsJsonAsync(
                    QueryClaimOrSettlementRequest.GetRoute(request.ClaimOrSettlementId.ToString()), request,
                    cancellationToken);
            // The body is read only after a 2xx status, so error responses are never deserialized.
            if (!response.IsSuccessStatusCode)
            {
                return Result<QueryClaimOrSettlementRequest.Comment>.Error();
            }

            // Comment here is the type nested in QueryClaimOrSettlementRequest, not the Comment
            // that the continue-workflow handler reads.
            QueryClaimOrSettlementRequest.Comment? query =
                await response.Content.ReadFromJsonAsync<QueryClaimOrSettlementRequest.Comment>(
                    cancellationToken: cancellationToken);
            return query is null
                ? Result<QueryClaimOrSettlementRequest.Comment>.Error()
                : Result<QueryClaimOrSettlementRequest.Comment>.Success(query);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error dispatching QueryClaimOrSettlementRequest");
            return Result<QueryClaimOrSettlementRequest.Comment>.Error();
        }
    }
}
