/*
 * Searches trading partners by term on the server and returns the deserialized Result unchanged.
 * Any exception is logged and turned into an error Result.
 */
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.PermissionGroups.Shared;
using MediatR;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;

namespace ClaimsManagement.Client.Features.PermissionGroups.Shared;
public class SearchTradingPartnersHandler : IRequestHandler<SearchTradingPartnersRequest, Result<SearchTradingPartnersRequest.TradingPartner[]>>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<SearchTradingPartnersHandler> _logger;

    public SearchTradingPartnersHandler(HttpClient httpClient, ILogger<SearchTradingPartnersHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<Result<SearchTradingPartnersRequest.TradingPartner[]>> Handle(SearchTradingPartnersRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // A non-success status makes GetFromJsonAsync throw, so HTTP errors are handled by the
            // catch rather than by a status check.
            return await _httpClient.GetFromJsonAsync<Result<SearchTradingPartnersRequest.TradingPartner[]>>(SearchTradingPartnersRequest.GetRoute(request.SearchTerm), cancellationToken);
        }
        catch (Exception ex)
        {
            // The message is a fixed literal rather than being built with nameof, so renaming the
            // request type leaves this text unchanged.
            _logger.LogError(ex, "Error dispatching SearchTradingPartnersForTenantRequest");
            return Result<SearchTradingPartnersRequest.TradingPartner[]>.Error();
        }
    }
}
