/*
 * A MediatR handler that posts the agreements request as JSON to the server and returns the
 * ClaimGenerationSettings Result read from the reply body. A failing status or any exception gives
 * an error Result, and exceptions are logged first.
 */
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Generate.GenerateClaim;
using ClaimsManagement.Shared.Features.Generate.Shared;
using MediatR;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;

namespace ClaimsManagement.Client.Features.Generate.Shared;

public class GetSettingsCombinationForAgreementsHandler : IRequestHandler<GetSettingsCombinationForAgreementsRequest, Result<ClaimGenerationSettings>>
{
    private readonly HttpClient Client;
    private readonly ILogger<GetSettingsCombinationForAgreementsHandler> Logger;

    public GetSettingsCombinationForAgreementsHandler(HttpClient client, ILogger<GetSettingsCombinationForAgreementsHandler> logger)
    {
        Client = client;
        Logger = logger;
    }

    public async Task<Result<ClaimGenerationSettings>> Handle(GetSettingsCombinationForAgreementsRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // The whole request object is serialized as the body, so any property added to it is
            // also sent to the server.
            HttpResponseMessage result = await Client.PostAsJsonAsync("api/get-settings-combination-for-agreements", request, cancellationToken);

            if (!result.IsSuccessStatusCode)
            {
                return Result<ClaimGenerationSettings>.Error();
            }

            return await result.Content.ReadFromJsonAsync<Result<ClaimGenerationSettings>>(cancellationToken);
        }
        catch(Exception exception)
        {
            // Cancellation through the token also lands here and is logged as an error rather than
            // passed up to the caller.
            Logger.LogError(exception, "Error dispatching GetSettingsCombinationForAgreementsHandler");
            return Result<ClaimGenerationSettings>.Error();
        }
    }
}
