/*
 * Fetches the claims home dashboard data for a MediatR request by calling `api/claims-home` over
 * the injected `HttpClient`. On a success status it reads a JSON `Result<HomeData>` and returns a
 * fresh `Success` that carries only its payload. A non-success status, or any exception, gives
 * `Error`, and exceptions are logged first.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Home.Claims;
using ClaimsManagement.Shared.Features.Home.Shared;

namespace ClaimsManagement.Client.Features.Home.Claims;

public class ClaimsHomeDataHandler
    : IRequestHandler<ClaimsHomeDataRequest, Result<HomeData>>
{
    private readonly ILogger<ClaimsHomeDataHandler> _logger;
    private readonly HttpClient _http;

    public ClaimsHomeDataHandler(
        ILogger<ClaimsHomeDataHandler> logger,
        HttpClient httpClient)
    {
        _logger = logger;
        _http = httpClient;
    }

    /// <summary>
    /// Gets home data for the client
    /// </summary>
    /// <param name="request">An instance of <see cref="ClaimsHomeDataRequest"/></param>
    /// <returns>Success/Error result</returns>
    public async Task<Result<HomeData>> Handle(
        ClaimsHomeDataRequest request,
        CancellationToken cancellationToken)
    {
        try
        {
            // The relative path is resolved against the client's `BaseAddress`. Cancelling
            // `cancellationToken` surfaces as an exception, which the catch below turns into
            // `Error`.
            var response = await _http.GetAsync("api/claims-home", cancellationToken);
            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadFromJsonAsync<Result<HomeData>>(cancellationToken);

                // If the body deserializes to null, reading `Payload` throws, and the catch block
                // returns `Error` instead.
                return Result<HomeData>.Success(result.Payload);
            }

            return Result<HomeData>.Error();
        }
        catch (Exception e)
        {
            // `OperationCanceledException` is caught here too, so a cancelled request is logged
            // and reported like any other failure.
            _logger.LogError(e, $"Error dispatching {nameof(ClaimsHomeDataRequest)}");
            return Result<HomeData>.Error();
        }
    }
}
