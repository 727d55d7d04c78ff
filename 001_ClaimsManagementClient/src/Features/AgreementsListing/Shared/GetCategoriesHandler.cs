/*
 * Fetches categories matching a search term with a GET to the route built by
 * GetCategoriesRequest.GetRoute, returning the server's Result as deserialized. Any exception,
 * including a non-success status (which GetFromJsonAsync reports by throwing), is logged and
 * becomes an error Result.
 */
using System.Net.Http.Json;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.AgreementsListing.Shared;
using MediatR;

namespace ClaimsManagement.Client.Features.AgreementsListing.Shared;

public class GetCategoriesHandler(HttpClient httpClient, ILogger<GetCategoriesHandler> logger)
    : IRequestHandler<GetCategoriesRequest, Result<GetCategoriesRequest.Category[]>>
{
    private readonly HttpClient _httpClient = httpClient;
    private readonly ILogger<GetCategoriesHandler> _logger = logger;

    public async Task<Result<GetCategoriesRequest.Category[]>> Handle(GetCategoriesRequest request, CancellationToken cancellationToken)
    {
        try
        {
            return await _httpClient.GetFromJsonAsync<Result<GetCategoriesRequest.Category[]>>(GetCategoriesRequest.GetRoute(request.SearchTerm), cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error dispatching GetCategoriesRequest");
            return Result<GetCategoriesRequest.Category[]>.Error();
        }
    }
}
