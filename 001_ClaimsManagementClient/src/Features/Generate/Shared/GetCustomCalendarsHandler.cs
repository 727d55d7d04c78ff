/*
 * A MediatR handler that fetches the custom calendars for generation with a GET to the server and
 * returns the Result read from the reply. Nothing from the request object is sent. Any non-success
 * status or thrown exception becomes a bare error Result, so callers get an error state without
 * detail instead of an exception.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Generate.Shared;
using System.Net.Http.Json;

namespace ClaimsManagement.Client.Features.Generate.Shared;

public class GetCustomCalendarsHandler : IRequestHandler<GetCustomCalendarsRequest, Result<GetCustomCalendarsRequest.CustomCalendar[]>>
{
    private readonly HttpClient HttpClient;
    private readonly ILogger<GetCustomCalendarsHandler> Logger;

    public GetCustomCalendarsHandler(HttpClient httpClient, ILogger<GetCustomCalendarsHandler> logger)
    {
        HttpClient = httpClient;
        Logger = logger;
    }

    public async Task<Result<GetCustomCalendarsRequest.CustomCalendar[]>> Handle(GetCustomCalendarsRequest request, CancellationToken cancellationToken)
    {
        try
        {
            HttpResponseMessage response = await HttpClient.GetAsync("api/get-custom-calendars-for-generation", cancellationToken);
            if (response.IsSuccessStatusCode)
            {
                Result<GetCustomCalendarsRequest.CustomCalendar[]> result = await response.Content.ReadFromJsonAsync<Result<GetCustomCalendarsRequest.CustomCalendar[]>>(cancellationToken);
                // The server's result is passed on as is, error state included, and if the body is
                // JSON null, reading it throws and ends up in the catch below.
                return result;
            }

            // A non-success status such as 404 or 500 is reported the same way as a transport
            // failure, and no status code or body is kept.
            return Result<GetCustomCalendarsRequest.CustomCalendar[]>.Error();
        }
        catch (Exception exception)
        {
            Logger.LogError(exception, "Error dispatching GetCustomCalendarsRequest");
            return Result<GetCustomCalendarsRequest.CustomCalendar[]>.Error();
        }
    }
}
