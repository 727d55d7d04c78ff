/*
 * Two MediatR handlers send admin-user requests from the client to the server over HTTP and return
 * the outcome as a Result. SearchUsersHandler issues a GET to the route built from the search term
 * and returns the server's JSON Result of users as it is. SaveAdminUsersHandler posts the whole
 * request as JSON and reports only whether the status code was a success. Both catch every
 * exception, including cancellation, log it and return Result.Error, so callers see a failed
 * Result instead of an exception.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.ManageAdminUsers;
using static ClaimsManagement.Shared.Features.ManageAdminUsers.SearchUsersRequest;
using User = ClaimsManagement.Shared.Features.ManageAdminUsers.SearchUsersRequest.User;

namespace ClaimsManagement.Client.Features.ManageAdminUsers;

public class SearchUsersHandler : IRequestHandler<SearchUsersRequest, Result<User[]>>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<SearchUsersHandler> _logger;

    public SearchUsersHandler(HttpClient httpClient, ILogger<SearchUsersHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<Result<User[]>> Handle(SearchUsersRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // GetFromJsonAsync throws HttpRequestException on a non-success status code, so such
            // responses also end up in the catch below as Result.Error.
            return await _httpClient
                .GetFromJsonAsync<Result<User[]>>(SearchUsersRequest.GetRoute(request.SearchTerm), cancellationToken);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error dispatching SearchUsersRequest");
            return Result<User[]>.Error();
        }
    }
}

public class SaveAdminUsersHandler : IRequestHandler<SaveAdminUsersRequest, Result>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<SaveAdminUsersHandler> _logger;

    public SaveAdminUsersHandler(HttpClient httpClient, ILogger<SaveAdminUsersHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<Result> Handle(SaveAdminUsersRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var response = await _httpClient.PostAsJsonAsync("api/admin-users/save-admin-users", request, cancellationToken);

            // The response body is not read, so any error detail the server sends back is dropped
            // and only the status code decides the Result.
            return response.IsSuccessStatusCode
                ? Result.Success()
                : Result.Error();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error dispatching SaveAdminUsersRequest");
            return Result.Error();
        }
    }
}
