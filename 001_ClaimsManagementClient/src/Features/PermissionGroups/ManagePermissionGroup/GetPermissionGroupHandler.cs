/*
 * Fetches one permission group from the server over HTTP as a MediatR request handler. The
 * request's id is turned into a route by the shared request type, and the JSON body is read
 * straight into a Result. Any failure is logged and returned as an error Result rather than
 * thrown.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.PermissionGroups.ManagePermissionGroup;

namespace ClaimsManagement.Client.Features.PermissionGroups.ManagePermissionGroup
{
    public class GetPermissionGroupHandler : IRequestHandler<GetPermissionGroupRequest, Result<GetPermissionGroupRequest.PermissionGroup>>
    {
        private readonly HttpClient _httpClient;
        private readonly ILogger<GetPermissionGroupHandler> _logger;

        public GetPermissionGroupHandler(HttpClient httpClient, ILogger<GetPermissionGroupHandler> logger)
        {
            _httpClient = httpClient;
            _logger = logger;
        }

        public async Task<Result<GetPermissionGroupRequest.PermissionGroup>> Handle(GetPermissionGroupRequest request, CancellationToken cancellationToken)
        {
            try
            {
                string _route = GetPermissionGroupRequest.GetRoute(request.PermissionGroupId.ToString());
                // GetFromJsonAsync throws on a non-success status code, so HTTP errors also end up
                // in the catch below.
                var _response = await _httpClient.GetFromJsonAsync<Result<GetPermissionGroupRequest.PermissionGroup>>(_route, cancellationToken);
                return _response;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error dispatching {nameof(GetPermissionGroupRequest)}");
                return Result<GetPermissionGroupRequest.PermissionGroup>.Error();
            }
        }
    }
}
