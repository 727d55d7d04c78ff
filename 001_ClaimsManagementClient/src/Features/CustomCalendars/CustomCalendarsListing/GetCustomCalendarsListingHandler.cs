/*
 * Serves the calendar listing request by posting it as JSON to the server and turning the reply
 * into a client result. A non-success HTTP status, or any exception, which is logged, yields an
 * Error result rather than a throw. A successful reply is rewrapped as Success around the server's
 * payload.
 */
using System.Net.Http.Json;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.CustomCalendars.CustomCalendarsListing;
using MediatR;
using Microsoft.Extensions.Logging;

namespace ClaimsManagement.Client.Features.CustomCalendars.CustomCalendarsListing;

public class GetCustomCalendarsListingHandler : IRequestHandler<GetCustomCalendarsListingRequest, Result<GetCustomCalendarsListingRequest.CustomCalendar[]>>
{
    private readonly ILogger<GetCustomCalendarsListingHandler> _logger;
    private readonly HttpClient _httpClient;

    public GetCustomCalendarsListingHandler(
        ILogger<GetCustomCalendarsListingHandler> logger,
        HttpClient httpClient)
    {
        _logger = logger;
        _httpClient = httpClient;
    }

    public async Task<Result<GetCustomCalendarsListingRequest.CustomCalendar[]>> Handle(GetCustomCalendarsListingRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // The whole request object, search term included, is the POST body.
            var response = await _httpClient.PostAsJsonAsync("api/custom-calendars", request, cancellationToken);
            if (!response.IsSuccessStatusCode)
            {
                return Result<GetCustomCalendarsListingRequest.CustomCalendar[]>.Error();
            }
            
            var result = await response.Content.ReadFromJsonAsync<Result<GetCustomCalendarsListingRequest.CustomCalendar[]>>(cancellationToken: cancellationToken);
            // A null payload becomes an empty array, so callers get a non-null collection on
            // success.
            return Result<GetCustomCalendarsListingRequest.CustomCalendar[]>.Success(result.Payload ?? []);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error dispatching GetCustomCalendarsRequest");
            return Result<GetCustomCalendarsListingRequest.CustomCalendar[]>.Error();
        }
    }
}
