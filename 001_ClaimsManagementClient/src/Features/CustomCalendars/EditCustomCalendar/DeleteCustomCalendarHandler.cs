/*
 * Sends a delete-calendar request to the server and turns the outcome into a shared Result. Only
 * the HTTP status decides the result, and the response body is never read. Any exception is logged
 * and mapped to an error Result, including a cancellation through the token, so this handler never
 * throws to its caller.
 */
using MediatR;

using ClaimsManagement.Shared.Features.CustomCalendars.EditCustomCalendar;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;

namespace ClaimsManagement.Client.Features.CustomCalendars.EditCustomCalendar;

using Shared = ClaimsManagement.Shared;

public class DeleteCustomCalendarHandler 
    : IRequestHandler<DeleteCustomCalendarRequest, Shared.Result>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<DeleteCustomCalendarHandler> _logger;

    public DeleteCustomCalendarHandler(
        HttpClient httpClient,
        ILogger<DeleteCustomCalendarHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<Shared.Result> Handle(DeleteCustomCalendarRequest request,
                                            CancellationToken cancellationToken)
    {
        try
        {
            // The whole request record is serialized as the JSON body, so any property added to it
            // is sent to the server as well.
            HttpResponseMessage response = await _httpClient.PostAsJsonAsync("api/delete-calendar",
                                                                             request,
                                                                             cancellationToken);

            // Any 2xx status counts as success, and every other status gives the same plain Error
            // with no detail attached.
            return response.IsSuccessStatusCode
                ? Shared.Result.Success()
                : Shared.Result.Error();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error dispatching DeleteCustomCalendarRequest");
            return Shared.Result.Error();
        }
    }
}
