/*
 * MediatR handler that fetches the currency list from the server's currencies endpoint as JSON and
 * returns the deserialized result as is. Any exception from the call is logged and turned into an
 * error result.
 */
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Shared;
using MediatR;
using System.Net.Http.Json;

namespace ClaimsManagement.Client.Features.Shared;

public class GetCurrenciesHandler(ILogger<GetCurrenciesHandler> logger, HttpClient httpClient) : IRequestHandler<GetCurrenciesRequest, Result<GetCurrenciesRequest.Currency[]>>
{
    public async Task<Result<GetCurrenciesRequest.Currency[]>> Handle(GetCurrenciesRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var response = await httpClient.GetFromJsonAsync<Result<GetCurrenciesRequest.Currency[]>>("api/currencies", cancellationToken);

            return response;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, $"Error dispatching {nameof(GetCurrenciesRequest)}");
        }

        // Reached only after an exception, so failures become an error result instead of
        // propagating.
        return Result<GetCurrenciesRequest.Currency[]>.Error();
    }
}
