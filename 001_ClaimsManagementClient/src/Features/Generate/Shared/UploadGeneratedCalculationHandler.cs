/*
 * A MediatR handler that posts the calculation upload request as JSON and turns the reply into
 * success or error by its status code alone; the response body is never read.
 */
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Generate.Shared;
using MediatR;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;

namespace ClaimsManagement.Client.Features.Generate.Shared;

public class UploadGeneratedCalculationHandler : IRequestHandler<UploadCalculationRequest, Result>
{
    private readonly HttpClient HttpClient;
    private readonly ILogger<UploadGeneratedCalculationHandler> Logger;

    public UploadGeneratedCalculationHandler(HttpClient httpClient, ILogger<UploadGeneratedCalculationHandler> logger)
    {
        HttpClient = httpClient;
        Logger = logger;
    }

    public async Task<Result> Handle(UploadCalculationRequest request, CancellationToken cancellationToken)
    {
        try
        {
            HttpResponseMessage response = await HttpClient.PostAsJsonAsync("api/upload-calculation", request, cancellationToken);
            // Any 2xx status counts as success, so a 204 with no body still gives Success, and
            // every other status gives Error.
            return response.IsSuccessStatusCode ? Result.Success() : Result.Error();
        }
        catch(Exception exception)
        {
            Logger.LogError(exception, "Error dispatching UploadCalculationRequest");
            return Result.Error();
        }
    }
}
