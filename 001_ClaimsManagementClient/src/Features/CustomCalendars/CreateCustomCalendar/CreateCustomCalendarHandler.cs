/*
 * MediatR handler that posts the new-calendar request as JSON and turns the HTTP outcome into a
 * `Result<Guid, string>`. A success unwraps the Guid payload from the server's `Result<Guid>`. A
 * 400 becomes the name-must-be-unique message. Other statuses and any exception are logged and end
 * in the generic unable-to-save message.
 */
using System.Net;
using System.Net.Http.Json;
using ClaimsManagement.Languages.Features.CustomCalendars;
using MediatR;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.CustomCalendars.CreateCustomCalendar;
using CustomCalendarsText = ClaimsManagement.Languages.Features.CustomCalendars.CustomCalendars;

namespace ClaimsManagement.Client.Features.CustomCalendars.CreateCustomCalendar;

public class CreateCustomCalendarHandler : IRequestHandler<AddCustomCalendarRequest, Result<Guid, string>>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<CreateCustomCalendarHandler> _logger;
    
    public CreateCustomCalendarHandler(HttpClient httpClient, ILogger<CreateCustomCalendarHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }
    
    public async Task<Result<Guid, string>> Handle(AddCustomCalendarRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var response = await _httpClient.PostAsJsonAsync("api/add-custom-calendar", request, cancellationToken);
            if (response.IsSuccessStatusCode)
            {
                var retVal = await response.Content.ReadFromJsonAsync<Result<Guid>>(cancellationToken);
                return Result<Guid, string>.Success(retVal.Payload);
            }
            
            // Every 400 is reported as a duplicate name, whatever the response body says.
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                return Result<Guid, string>.Error(CustomCalendarsText.CalendarNameMustBeUnique);
            }

            // Other failure statuses are only logged here and fall through to the shared error
            // return.
            _logger.LogError($"Error dispatching AddCustomCalendarRequest");
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, $"Error dispatching AddCustomCalendarRequest");
            
        }

        // Reached after a logged non-success status or a caught exception.
        return Result<Guid, string>.Error(CustomCalendarsText.UnableToSaveCalendar);
    }
}
