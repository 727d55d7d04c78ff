/*
 * Asks the server whether claim names clash when a claim is updated, as a MediatR request handler.
 * It posts the request as JSON and, on a success status, returns the server's own Result<bool>. A
 * failure status or any exception becomes Result<bool>.Error.
 */
using ClaimsManagement.Shared.Features.Manage.ManageClaim;
using ClaimsManagement.Shared;
using MediatR;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;

namespace ClaimsManagement.Client.Features.Manage.ManageClaim;

public class CheckDuplicateClaimNameOnUpdateHandler(HttpClient httpClient, ILogger<CheckDuplicateClaimNameOnUpdateHandler> logger) : IRequestHandler<CheckDuplicateClaimNamesOnUpdateRequest, Result<bool>>
{
    public async Task<Result<bool>> Handle(CheckDuplicateClaimNamesOnUpdateRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var response = await httpClient.PostAsJsonAsync("api/check-duplicate-names-on-update", request, cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                // If the body deserialises to null, reading it throws, and the catch below
                // turns that into Error.
                var namesExists = await response.Content.ReadFromJsonAsync<Result<bool>>();
                return namesExists;
            }
            // A non-success status is not logged. Only thrown exceptions, including cancellation
            // through the token, reach the logger.
            return Result<bool>.Error();
        }
        catch (Exception e)
        {
            logger.LogError(e, $"Error dispatching {nameof(CheckDuplicateClaimNamesOnUpdateRequest)}");
            return Result<bool>.Error();
        }
    }
}
