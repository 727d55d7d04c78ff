/*
 * Fetches one claim from the server by its id over HTTP GET and returns the server's Result
 * unchanged. Any exception becomes an empty error Result, so callers of the mediator never see a
 * throw.
 */
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Manage.ManageClaim;
using ClaimsManagement.Shared.Features.Manage.Shared;
using MediatR;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;

namespace ClaimsManagement.Client.Features.Manage.ManageClaim;

public class GetClaimHandler : IRequestHandler<GetClaimRequest, Result<MappedClaimOrSettlement>>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<GetClaimHandler> _logger;

    public GetClaimHandler(HttpClient httpClient, ILogger<GetClaimHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<Result<MappedClaimOrSettlement>> Handle(GetClaimRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // The path comes from the shared request type's GetRoute, given the claim id's string
            // form.
            string route = GetClaimRequest.GetRoute(request.ClaimId.ToString());

            Result<MappedClaimOrSettlement> response = await  _httpClient.GetFromJsonAsync<Result<MappedClaimOrSettlement>>(route, cancellationToken);

            return response;
        }
        catch (Exception e)
        {
            // GetFromJsonAsync throws on a non-success status, so HTTP errors land here too, along
            // with network failures and cancellation.
            _logger.LogError(e, "Error dispatching GetClaimRequest");
            return Result<MappedClaimOrSettlement>.Error();
        }
    }
}
