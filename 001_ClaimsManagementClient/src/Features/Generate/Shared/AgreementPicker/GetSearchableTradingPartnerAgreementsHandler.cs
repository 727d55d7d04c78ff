/*
 * Handles a MediatR agreement-search request by building a route from the trading partner id,
 * agreement name and claims flag, then fetching the JSON result over HTTP; exceptions become a
 * logged error result.
 */
namespace ClaimsManagement.Client.Features.Generate.Shared.AgreementPicker;

using Microsoft.Extensions.Logging;

using System.Net.Http.Json;

using ClaimsManagement.Shared.Features.Generate.Shared.AgreementPicker;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Generate.Shared;

public class GetSearchableTradingPartnerAgreementsHandler(HttpClient httpClient, ILogger<GetSearchableTradingPartnerAgreementsHandler> logger) : MediatR.IRequestHandler<GetSearchableTradingPartnerAgreementsRequest, Result<Agreement[]>>
{
    private HttpClient http = httpClient;
    private ILogger<GetSearchableTradingPartnerAgreementsHandler> log = logger;

    public async Task<Result<Agreement[]>> Handle(GetSearchableTradingPartnerAgreementsRequest request, CancellationToken cancellationToken)
    {
        try
        {
            string url = GetSearchableTradingPartnerAgreementsRequest.GetRoute(request.TradingPartnerId.ToString(), request.AgreementName, request.IsClaims);
            // GetFromJsonAsync throws on a non-success status code, so HTTP failures also end up
            // in the catch below.
            return await http.GetFromJsonAsync<Result<Agreement[]>>(url, cancellationToken);
        }
        catch (Exception exc)
        {
            log.LogError(exc, "Error dispatching GetSearchableTradingPartnerAgreementsRequest");
            // Callers get an error Result instead of an exception, even on cancellation, because
            // OperationCanceledException is caught here too.
            return await Task.FromResult(Result<Agreement[]>.Error());
        }
    }
}
