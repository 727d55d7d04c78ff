/*
 * MediatR handler that looks up trading partners through the server and returns the deserialized
 * JSON result. The route is built from the request's search term and two partner-filter flags. Any
 * exception from the call is logged and turned into an error result instead of being thrown to the
 * caller.
 */
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Shared.PartnerPicker;
using MediatR;
using System.Net.Http.Json;

namespace ClaimsManagement.Client.Features.Shared.PartnerPicker;

public class GetTradingPartnersHandler : IRequestHandler<GetTradingPartnersRequest, Result<TradingPartner[]>>
{
    private HttpClient _httpClient;
    private ILogger<GetTradingPartnersHandler> _logger;

    public GetTradingPartnersHandler(HttpClient httpClient, ILogger<GetTradingPartnersHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<Result<TradingPartner[]>> Handle(GetTradingPartnersRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // The route comes from the shared request type's GetRoute rather than a literal path
            // in this handler.
            return await _httpClient.GetFromJsonAsync<Result<TradingPartner[]>>(GetTradingPartnersRequest.GetRoute(request.SearchTerm, request.GetClaimsPartners, request.GetPartnersWithWriteAccess), cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"Error dispatching {nameof(GetTradingPartnersRequest)}");
        }

        return Result<TradingPartner[]>.Error();
    }
}
