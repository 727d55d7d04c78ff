/*
 * Tells the server to mark a claim as posted with an HTTP PATCH and reports the outcome as a
 * Result carrying either true or a localized error message. Failed statuses and exceptions both
 * log an error and return the same message, so the caller cannot tell them apart from the result
 * alone.
 */
using ClaimsManagement.Languages.Features.ManageClaim;
using ClaimsManagement.Shared.Features.Manage.ManageClaim;
using MediatR;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;

namespace ClaimsManagement.Client.Features.Manage.ManageClaim;

public class MarkClaimAsPostedHandler : IRequestHandler<MarkClaimAsPostedRequest, ClaimsManagement.Shared.Result<bool,string>>
{
    private HttpClient _httpClient;
    private ILogger<MarkClaimAsPostedHandler> _logger;

    public MarkClaimAsPostedHandler(HttpClient httpClient, ILogger<MarkClaimAsPostedHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<ClaimsManagement.Shared.Result<bool, string>> Handle(MarkClaimAsPostedRequest request, CancellationToken ct)
    {
        try
        {
            // The claim id goes into the route via the shared GetRoute, and the full request is
            // also sent as the JSON body.
            HttpResponseMessage response = await _httpClient.PatchAsJsonAsync(MarkClaimAsPostedRequest.GetRoute(request.ClaimId.ToString()), request, ct);

            if (response.IsSuccessStatusCode)
            {
                // The payload is always true; success is signalled by the Result itself.
                return ClaimsManagement.Shared.Result<bool, string>.Success(true);
            }
            else
            {
                _logger.LogError("Error dispatching MarkClaimAsPostedRequest");
                return ClaimsManagement.Shared.Result<bool, string>.Error(ClaimsManagement.Languages.Features.ManageClaim.ManageClaim.ErrorMarkingClaimAsPosted);
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error dispatching MarkClaimAsPostedRequest");
            return ClaimsManagement.Shared.Result<bool, string>.Error(ClaimsManagement.Languages.Features.ManageClaim.ManageClaim.ErrorMarkingClaimAsPosted);
        }
    }
}   
