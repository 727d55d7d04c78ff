/*
 * Fetches a map of calendar ids to names from "api/get-custom-calendars" for a MediatR
 * GetCustomCalendarsRequest, whose fields are not used. A success status has its JSON body read.
 * Any other status, or any exception (including cancellation), gives an error Result, and
 * exceptions are logged first.
 */
using System.Net.Http.Json;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.SettingsHierarchy;
using MediatR;
using Microsoft.Extensions.Logging;

namespace ClaimsManagement.Client.Features.SettingsHierarchy;

public class GetClaimCalendarsHandler : IRequestHandler<GetCustomCalendarsRequest, Result<Dictionary<Guid, string>>>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<GetClaimCalendarsHandler> _logger;

    public GetClaimCalendarsHandler(HttpClient httpClient, ILogger<GetClaimCalendarsHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<Result<Dictionary<Guid, string>>> Handle(GetCustomCalendarsRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var response = await _httpClient.GetAsync("api/get-custom-calendars", cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadFromJsonAsync<Result<Dictionary<Guid, string>>>(cancellationToken);
                // Only the body's Payload is kept, and the server Result's own success flag is not
                // checked. A null body makes result.Payload throw, which the catch turns into an
                // error.
                return Result<Dictionary<Guid, string>>.Success(result.Payload);
            }

            return Result<Dictionary<Guid, string>>.Error();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error dispatching GetClaimCalendarsRequest");
            return Result<Dictionary<Guid, string>>.Error();
        }
    }
}
