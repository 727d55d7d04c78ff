/*
 * Asks the server whether a permission group name is already taken while that group is being
 * updated. It posts the whole request as JSON to a route built from the group's id. A non-success
 * status and any thrown exception both become a plain error Result, so the caller gets a Result
 * rather than an exception.
 */
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.PermissionGroups.ManagePermissionGroup;
using MediatR;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;

namespace ClaimsManagement.Client.Features.PermissionGroups.ManagePermissionGroup;
public class CheckDuplicatePermissionGroupNameOnUpdateHandler : IRequestHandler<CheckDuplicatePermissionGroupNamesOnUpdateRequest , Result<bool>>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<CheckDuplicatePermissionGroupNameOnUpdateHandler> _logger;

    public CheckDuplicatePermissionGroupNameOnUpdateHandler(HttpClient httpClient, ILogger<CheckDuplicatePermissionGroupNameOnUpdateHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<Result<bool>> Handle(CheckDuplicatePermissionGroupNamesOnUpdateRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // The id goes into the route through GetRoute, and the full request object is
            // serialized again as the JSON body.
            var response = await _httpClient.PostAsJsonAsync(CheckDuplicatePermissionGroupNamesOnUpdateRequest.GetRoute(request.PermissionGroupId.ToString()), request, cancellationToken);
            // On success the server's result is returned as is, so its own error state is kept.
            if (response.IsSuccessStatusCode)
                return await response.Content.ReadFromJsonAsync<Result<bool>>(cancellationToken: cancellationToken);
            else
                return Result<bool>.Error();
        }
        catch (Exception ex)
        {
            // Cancellation through the token also lands here and ends as Error instead of
            // propagating to the caller.
            _logger.LogError(ex, $"Error dispatching {nameof(CheckDuplicatePermissionGroupNamesOnUpdateRequest)}");
            return Result<bool>.Error();
        }
    }
}
