/*
 * Sends an edited permission group to the server as a MediatR request handler. It issues an HTTP
 * PUT to a route built from the group's id, with the group itself as the JSON body, and reports
 * the outcome as a Result holding a Guid.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.PermissionGroups.ManagePermissionGroup;

namespace ClaimsManagement.Client.Features.PermissionGroups.ManagePermissionGroup
{
    public class SavePermissionGroupHandler : IRequestHandler<SavePermissionGroupRequest, Result<Guid>>
    {
        private readonly HttpClient _httpClient;
        private readonly ILogger<SavePermissionGroupHandler> _logger;

        public SavePermissionGroupHandler(HttpClient httpClient, ILogger<SavePermissionGroupHandler> logger)
        {
            _httpClient = httpClient;
            _logger = logger;
        }

        public async Task<Result<Guid>> Handle(SavePermissionGroupRequest request, CancellationToken cancellationToken)
        {
            try
            {
                var response = await _httpClient.PutAsJsonAsync(SavePermissionGroupRequest.GetRoute(request.PermissionGroupId.ToString()), request.PermissionGroup, cancellationToken);
                // PutAsJsonAsync does not throw on an error status, so a failed status is checked
                // here and yields an error Result without logging.
                if (response.IsSuccessStatusCode)
                {
                    var result = await response.Content.ReadFromJsonAsync<Result<Guid>>(cancellationToken);
                    // Only the server's Payload is kept and is wrapped in a fresh success Result.
                    return Result<Guid>.Success(result.Payload);
                }
                return Result<Guid>.Error();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error dispatching {nameof(SavePermissionGroupRequest)}");
                return Result<Guid>.Error();
            }
        }
    }
}
