/*
 * Turns a GetTradingPartnersForAdminRequest into an HTTP GET on a route built from its SearchTerm,
 * and returns the server's Result of trading partners. Any exception is logged and becomes an
 * error Result.
 */
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Shared.PartnerPicker;
using ClaimsManagement.Shared.Features.Shared.PartnerPicker.AdminPartnerPicker;
using MediatR;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;

namespace ClaimsManagement.Client.Features.Shared.PartnerPicker.AdminPartnerPicker;

public class GetTradingPartnersForAdminPagesHandler : IRequestHandler<GetTradingPartnersForAdminRequest, Result<TradingPartner[]>>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<GetTradingPartnersForAdminPagesHandler> _logger;

    public GetTradingPartnersForAdminPagesHandler(HttpClient httpClient, ILogger<GetTradingPartnersForAdminPagesHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<Result<TradingPartner[]>> Handle(GetTradingPartnersForAdminRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // GetFromJsonAsync throws on a non-success status, so that case ends in the catch. A
            // readable body is returned as is, with the server's own success flag kept.
            return await _httpClient.GetFromJsonAsync<Result<TradingPartner[]>>(GetTradingPartnersForAdminRequest.GetRoute(request.SearchTerm), cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error dispatching GetTradingPartnersForAdminRequest");
            return Result<TradingPartner[]>.Error();
        }
    }
}
