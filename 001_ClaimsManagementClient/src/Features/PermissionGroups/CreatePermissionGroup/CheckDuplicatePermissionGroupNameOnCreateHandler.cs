/*
 * Forwards a duplicate-name check for a new permission group from the MediatR pipeline to the
 * server, posting the request as JSON. A success status yields the server's own Result<bool>,
 * while a failed status or any thrown exception yields a bare Error result, so transport failures
 * reach callers as a Result rather than as an exception.
 */
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.PermissionGroups.CreatePermissionGroup;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.Logging;

namespace ClaimsManagement.Client.Features.PermissionGroups.CreatePermissionGroup;

public class CheckDuplicatePermissionGroupNameOnCreateHandler : IRequestHandler<CheckDuplicatePermissionGroupNamesOnCreateRequest, Result<bool>>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<CheckDuplicatePermissionGroupNameOnCreateHandler> _logger;

    public CheckDuplicatePermissionGroupNameOnCreateHandler(HttpClient httpClient, ILogger<CheckDuplicatePermissionGroupNameOnCreateHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<Result<bool>> Handle(CheckDuplicatePermissionGroupNamesOnCreateRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // The relative path is resolved against the injected client's BaseAddress, and the
            // whole request object is serialized as the body.
            var response = await _httpClient.PostAsJsonAsync("api/permission-group/check-duplicate-names-on-create", request, cancellationToken);
            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadFromJsonAsync<Result<bool>>(cancellationToken);
                // The server's result is returned as is, so an error status from the server is kept.
                return result;
            }
            // Any non-2xx status, such as 404 or 500, becomes an Error with nothing from the
            // response body.
            return Result<bool>.Error();
        }
        catch (Exception ex)
        {
            // A cancelled cancellationToken also lands here, so cancellation is logged and
            // returned as Error instead of propagating.
            _logger.LogError(ex, "Error dispatching CheckDuplicatePermissionGroupNamesOnCreateRequest");
            return Result<bool>.Error();
        }
    }
}
