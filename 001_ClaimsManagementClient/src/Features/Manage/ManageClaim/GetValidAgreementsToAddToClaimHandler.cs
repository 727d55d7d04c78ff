/*
 * Asks the server which agreements may be added to a claim by posting the whole request as JSON,
 * and hands back the agreement array as a fresh success Result. Non-success statuses and
 * exceptions both become an empty error Result, and exceptions are also logged.
 */
using ClaimsManagement.Shared.Features.Manage.ManageClaim;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Components;
using System.Net.Http.Json;
using ClaimsManagement.Shared;
using MediatR;
using ClaimsManagement.Shared.Features.Manage.Shared;

namespace ClaimsManagement.Client.Features.Manage.ManageClaim;
public class GetValidAgreementsToAddToClaimHandler : IRequestHandler<GetValidAgreementsToAddToClaimRequest, Result<Agreement[]>>
{
    private readonly ILogger<GetValidAgreementsToAddToClaimHandler> _logger;
    private readonly HttpClient _httpClient;

    public GetValidAgreementsToAddToClaimHandler(ILogger<GetValidAgreementsToAddToClaimHandler> logger, HttpClient httpClient)
    {
        _logger = logger;
        _httpClient = httpClient;
    }

    public async Task<Result<Agreement[]>> Handle(GetValidAgreementsToAddToClaimRequest request, CancellationToken cancellationToken)
    {
        try
        {
            HttpResponseMessage response = await _httpClient.PostAsJsonAsync("api/get-agreements-to-add-to-claim", request, cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                // Only the Payload of the server's Result is kept and rewrapped, so any status
                // inside the body is not consulted. A body that reads as null throws here and is
                // caught below.
                var agreements = (await response.Content.ReadFromJsonAsync<Result<Agreement[]>>(cancellationToken)).Payload;
                return Result<Agreement[]>.Success(agreements);
            }
            return Result<Agreement[]>.Error();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error dispatching GetValidAgreementsToAddToClaimRequest");
            return Result<Agreement[]>.Error();
        }
    }
}
