/*
 * Handles a MediatR request for the settlements home data by calling the server's settlements-home
 * endpoint and wrapping what comes back in a Result. A success status returns the server's payload
 * as a new success result, while a failure status or any thrown exception returns an empty error
 * result.
 */
using System.Net.Http.Json;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Home.Settlements;
using ClaimsManagement.Shared.Features.Home.Shared;
using MediatR;
using Microsoft.Extensions.Logging;

namespace ClaimsManagement.Client.Features.Home.Settlements;

public class SettlementsHomeDataHandler : IRequestHandler<SettlementsHomeDataRequest, Result<HomeData>>
{
    private readonly ILogger<SettlementsHomeDataHandler> _logger;
    private readonly HttpClient _httpClient;

    public SettlementsHomeDataHandler(ILogger<SettlementsHomeDataHandler> logger, HttpClient httpClient)
    {
        _logger = logger;
        _httpClient = httpClient;
    }

    public async Task<Result<HomeData>> Handle(SettlementsHomeDataRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // The relative path is resolved against the injected HttpClient's base address.
            var response = await _httpClient.GetAsync($"api/settlements-home", cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadFromJsonAsync<Result<HomeData>>(cancellationToken);
                // Only the Payload is kept.
                return Result<HomeData>.Success(result!.Payload!);
            }
            else
            {
                return Result<HomeData>.Error();
            }
        }
        catch (Exception ex)
        {
            // Cancellation and network exceptions also land here, so the caller gets an error
            // result instead of an exception.
            _logger.LogError(ex, "Error dispatching SettlementsHomeDataRequest");

            return Result<HomeData>.Error();
        }
    }
}
