/*
 * Fetches one custom calendar from the server by its id and hands back the server's own Result.
 * Any failure, whether in the network, the status or the JSON, is logged and becomes an error
 * Result instead of an exception.
 */
using MediatR;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.CustomCalendars.EditCustomCalendar;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;
using ClaimsManagement.Shared.Features.CustomCalendars.Shared;

namespace ClaimsManagement.Client.Features.CustomCalendars.EditCustomCalendar;

public class GetCustomCalendarHandler 
    : IRequestHandler<GetCustomCalendarRequest, Result<CustomCalendar>>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<GetCustomCalendarHandler> _logger;

    public GetCustomCalendarHandler(
        HttpClient httpClient, 
        ILogger<GetCustomCalendarHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<Result<CustomCalendar>> Handle(GetCustomCalendarRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // The route comes from the request type's own GetRoute, so the URL format is defined
            // in one place, beside the request.
            string route = GetCustomCalendarRequest.GetRoute(request.CalendarId.ToString());
            // GetFromJsonAsync throws on a non-success status or on JSON it can't parse, and the
            // catch below turns that into Result.Error. On a 2xx response, any Result the server
            // sent, an error one included, is passed through unchanged.
            return await _httpClient.GetFromJsonAsync<Result<CustomCalendar>>(route, cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error dispatching GetCustomCalendarRequest");
            return Result<CustomCalendar>.Error();
        }
    }
}
