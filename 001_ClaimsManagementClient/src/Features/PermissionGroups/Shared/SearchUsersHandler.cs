/*
 * Searches users by term on the server, passing the term into the route, and returns the
 * deserialized Result as it was received.
 */
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.PermissionGroups.Shared;
using MediatR;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;

namespace ClaimsManagement.Client.Features.PermissionGroups.Shared;
public class SearchUsersHandler : IRequestHandler<SearchUsersRequest, Result<SearchUsersRequest.User[]>>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<SearchUsersHandler> _logger;

    public SearchUsersHandler(HttpClient httpClient, ILogger<SearchUsersHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<Result<SearchUsersRequest.User[]>> Handle(SearchUsersRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // A non-success status makes GetFromJsonAsync throw HttpRequestException, so HTTP
            // errors, bad JSON and cancellation all reach the catch and become an error Result.
            return await _httpClient.GetFromJsonAsync<Result<SearchUsersRequest.User[]>>(SearchUsersRequest.GetRoute(request.SearchTerm), cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"Error dispatching {nameof(SearchUsersRequest)}");
            return Result<SearchUsersRequest.User[]>.Error();
        }
    }
}
