/*
 * Saves a settlement agreement's details for a MediatR request by posting the whole request as
 * JSON. Only the status code is used: a success status gives Result.Success and a failure status
 * gives Result.Error. Exceptions, including cancellation through the token, are logged and also
 * become Result.Error.
 */
using ClaimsManagement.Shared.Features.Manage.ManageSettlement.SettlementAgreementDetails;
using ClaimsManagement.Shared;
using MediatR;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;

namespace ClaimsManagement.Client.Features.Manage.ManageSettlement.SettlementAgreementDetails;

public class SaveSettlementAgreementDetailsHandler(HttpClient httpClient, ILogger<SaveSettlementAgreementDetailsHandler> logger) : IRequestHandler<SaveSettlementAgreementDetailsRequest, Result>
{
    public async Task<Result> Handle(SaveSettlementAgreementDetailsRequest detailsRequest, CancellationToken cancellationToken)
    {
        try
        {
            var response = await httpClient.PostAsJsonAsync("api/save-settlement-erp-column-values", detailsRequest, cancellationToken);

            return response.IsSuccessStatusCode
                ? Result.Success()
                : Result.Error();
        }
        catch (Exception e)
        {
            logger.LogError(e, $"Error dispatching {nameof(SaveSettlementAgreementDetailsRequest)}");
            return Result.Error();
        }
    }
}
