/*
 * Searches categories on the server by a search term and returns the server's Result of category
 * array exactly as it was deserialized.
 */
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.PermissionGroups.Shared;
using MediatR;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;

namespace ClaimsManagement.Client.Features.PermissionGroups.Shared;
public class SearchCategoriesHandler : IRequestHandler<SearchCategoriesRequest, Result<SearchCategoriesRequest.Category[]>>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<SearchCategoriesHandler> _logger;

    public SearchCategoriesHandler(HttpClient httpClient, ILogger<SearchCategoriesHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<Result<SearchCategoriesRequest.Category[]>> Handle(SearchCategoriesRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // GetFromJsonAsync throws on a non-success status code, so HTTP errors, malformed JSON
            // and cancellation all reach the catch below. The term is handed to GetRoute
            // unchanged.
            return await _httpClient.GetFromJsonAsync<Result<SearchCategoriesRequest.Category[]>>(SearchCategoriesRequest.GetRoute(request.SearchTerm), cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"Error dispatching {nameof(SearchCategoriesRequest)}");
            return Result<SearchCategoriesRequest.Category[]>.Error();
        }
    }
}
