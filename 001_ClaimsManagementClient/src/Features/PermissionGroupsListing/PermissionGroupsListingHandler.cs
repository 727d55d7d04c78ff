/*
 * Answers GetPermissionGroupsRequest by reading the permission group list from the
 * api/permission-groups route as JSON that is already wrapped in a Result. Any exception is logged
 * and turned into an error Result instead of being thrown.
 */
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.PermissionGroupsListing;
using MediatR;
using System.Net.Http.Json;

namespace ClaimsManagement.Client.Features.PermissionGroupsListing;

public class PermissionGroupsListingHandler(ILogger<PermissionGroupsListingHandler> logger, HttpClient httpClient) 
    : IRequestHandler<GetPermissionGroupsRequest, Result<GetPermissionGroupsRequest.PermissionGroup[]>>
{
    private readonly ILogger<PermissionGroupsListingHandler> _logger = logger;
    private readonly HttpClient _httpClient = httpClient;
    public async Task<Result<GetPermissionGroupsRequest.PermissionGroup[]>> Handle(GetPermissionGroupsRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var route = "api/permission-groups";
            // The deserialized Result is returned as the server sent it, and its success flag is
            // not checked here.
            return await _httpClient.GetFromJsonAsync<Result<GetPermissionGroupsRequest.PermissionGroup[]>>(route, cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error dispatching GetPermissionGroupsRequest");
            return Result<GetPermissionGroupsRequest.PermissionGroup[]>.Error();
        }
    }
}
