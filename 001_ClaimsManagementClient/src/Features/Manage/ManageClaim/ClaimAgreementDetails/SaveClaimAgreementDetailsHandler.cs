/*
 * A MediatR handler posts the save request as JSON to the server endpoint and maps the outcome to
 * a Result. A success status gives Success, and a failure status or any exception gives Error,
 * with the exception logged. The modal only checks IsSuccess.
 */
using ClaimsManagement.Shared;
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using ClaimsManagement.Shared.Features.Manage.ManageClaim.ClaimAgreementDetails;
using MediatR;

namespace ClaimsManagement.Client.Features.Manage.ManageClaim.ClaimAgreementDetails;

public class SaveClaimAgreementDetailsHandler : IRequestHandler<SaveClaimAgreementDetailsRequest, Result>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<SaveClaimAgreementDetailsHandler> _logger;

    public SaveClaimAgreementDetailsHandler(HttpClient httpClient, ILogger<SaveClaimAgreementDetailsHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<Result> Handle(SaveClaimAgreementDetailsRequest detailsRequest, CancellationToken cancellationToken)
    {
        try
        {
            // A cancelled token throws an OperationCanceledException, which the catch below also
            // turns into Error.
            var response = await _httpClient.PostAsJsonAsync("api/save-claim-erp-column-values", detailsRequest, cancellationToken);
            return response.IsSuccessStatusCode ? Result.Success() : Result.Error();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error dispatching SaveClaimAgreementDetailsRequest");
            return Result.Error();
        }
    }
}
