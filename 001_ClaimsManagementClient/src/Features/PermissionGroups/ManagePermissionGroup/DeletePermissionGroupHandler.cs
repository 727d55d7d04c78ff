/*
 * Deletes a permission group on the server by sending an HTTP DELETE to a route built from the
 * group's id. It reports only whether the call succeeded.
 */
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.PermissionGroups.ManagePermissionGroup;
using MediatR;
using Microsoft.Extensions.Logging;

namespace ClaimsManagement.Client.Features.PermissionGroups.ManagePermissionGroup;
public class DeletePermissionGroupHandler : IRequestHandler<DeletePermissionGroupRequest, Result>
{
    private readonly ILogger<DeletePermissionGroupHandler> _logger;
    private readonly HttpClient _httpClient;
    public DeletePermissionGroupHandler(ILogger<DeletePermissionGroupHandler> logger, HttpClient httpClient)
    {
        _logger = logger;
        _httpClient = httpClient;
    }

    public async Task<Result> Handle(DeletePermissionGroupRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var route = DeletePermissionGroupRequest.GetRoute(request.PermissionGroupId.ToString());
            var response = await _httpClient.DeleteAsync(route, cancellationToken);
            // No response body is read, so the status code alone decides between Success and
            // Error.
            return response.IsSuccessStatusCode ? Result.Success() : Result.Error();
        }
        catch (Exception ex)
        {
            // Network failures and cancellation both end up here and become a plain Error, so the
            // caller never sees the exception.
            _logger.LogError(ex, $"Error dispatching {nameof(DeletePermissionGroupRequest)}");
            return Result.Error();
        }
    }
}
