/*
 * Saves a claim by posting the request as JSON and reduces the reply to a payload-free Result:
 * success for any 2xx status, error otherwise. Exceptions are logged and also return an error, so
 * the mediator call never throws.
 */
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Manage.ManageClaim;
using MediatR;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;

namespace ClaimsManagement.Client.Features.Manage.ManageClaim;

public class SaveClaimHandler : IRequestHandler<SaveClaimRequest, Result>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<SaveClaimHandler> _logger;

    public SaveClaimHandler(HttpClient httpClient, ILogger<SaveClaimHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<Result> Handle(SaveClaimRequest request, CancellationToken cancellationToken)
    {
        try
        {
            HttpResponseMessage response = await _httpClient.PostAsJsonAsync("api/save-claim", request, cancellationToken);

            // The response body is never read, so any server-side details are dropped.
            return response.IsSuccessStatusCode ? Result.Success() : Result.Error();

        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error dispatching SaveClaimRequest");
            return Result.Error();
        }
    }
}
