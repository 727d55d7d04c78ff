/*
 * Saves a custom calendar by sending the request record as JSON with an HTTP PUT and reduces the
 * reply to a shared Result. Success depends only on the status code, and the response body is not
 * read. Exceptions, cancellation included, are logged and returned as Result.Error, so callers
 * branch on the Result instead of catching.
 */
using MediatR;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.CustomCalendars.EditCustomCalendar;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;

namespace ClaimsManagement.Client.Features.CustomCalendars.EditCustomCalendar;

public class SaveCustomCalendarHandler 
    : IRequestHandler<SaveCustomCalendarRequest, Result>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<SaveCustomCalendarHandler> _logger;

    public SaveCustomCalendarHandler(
        HttpClient httpClient,
        ILogger<SaveCustomCalendarHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<Result> Handle(SaveCustomCalendarRequest request,
                                     CancellationToken cancellationToken)
    {
        try
        {
            // The fixed path is relative, so it resolves against the BaseAddress the injected
            // HttpClient was configured with.
            HttpResponseMessage response = await _httpClient.PutAsJsonAsync("api/save-custom-calendar",
                                                                            request,
                                                                            cancellationToken);
            // A 2xx status, such as 200 or 204, gives Success; a validation failure such as 400
            // gives the same bare Error as a server fault.
            return response.IsSuccessStatusCode
                ? Result.Success()
                : Result.Error();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error dispatching SaveCustomCalendarRequest");
            return Result.Error();
        }
    }
}
