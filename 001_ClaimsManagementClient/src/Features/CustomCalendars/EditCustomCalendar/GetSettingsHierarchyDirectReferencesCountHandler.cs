/*
 * Asks the server for the data needed before a calendar is replaced, keyed by the calendar's Guid.
 * It builds a GET route from the id, then deserializes the server's Result wrapper directly.
 * Transport, status and parsing failures are all caught, logged and returned as an error Result,
 * so callers only have to branch on the Result.
 */
using MediatR;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.CustomCalendars.EditCustomCalendar;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;
using System.Threading;
using System;

namespace ClaimsManagement.Client.Features.CustomCalendars.EditCustomCalendar;

public class GetSettingsHierarchyDirectReferencesCountHandler 
    : IRequestHandler<GetSettingsHierarchyDirectReferencesCountRequest, Result<GetSettingsHierarchyDirectReferencesCountRequest.DataForCalendarReplacement>>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<GetSettingsHierarchyDirectReferencesCountHandler> _logger;

    public GetSettingsHierarchyDirectReferencesCountHandler(
        HttpClient httpClient,
        ILogger<GetSettingsHierarchyDirectReferencesCountHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<Result<GetSettingsHierarchyDirectReferencesCountRequest.DataForCalendarReplacement>>
                        Handle(GetSettingsHierarchyDirectReferencesCountRequest request,
                        CancellationToken cancellationToken)
    {
        try
        {
            // The Guid is turned into text only to build the route. A Guid.Empty id is not
            // rejected here and is sent to the server as it is.
            Guid id = request.CalendarId;
            string route = GetSettingsHierarchyDirectReferencesCountRequest.GetRoute(id.ToString());

            // The server's JSON must match Result of the nested DataForCalendarReplacement type; a
            // shape mismatch throws and ends in the catch. A non-success status also throws inside
            // GetFromJsonAsync rather than returning a value.
            return await _httpClient.GetFromJsonAsync<Result<GetSettingsHierarchyDirectReferencesCountRequest.DataForCalendarReplacement>>(route,
                cancellationToken);
        }
        catch (Exception ex)
        {
            // Cancellation through the token lands here too, so a cancelled call is logged as an
            // error.
            _logger.LogError(ex, "Error dispatching GetSettingsHierarchyDirectReferencesCountRequest");
            return Result<GetSettingsHierarchyDirectReferencesCountRequest.DataForCalendarReplacement>.Error();
        }
    }
}
