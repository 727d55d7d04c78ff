using MediatR;

namespace ClaimsManagement.Shared.Features.PermissionGroupsListing;

/// <summary>
/// Represents a request for getting permission group list.
/// </summary>
public record GetPermissionGroupsRequest() : IRequest<Result<GetPermissionGroupsRequest.PermissionGroup[]>>
{
    /// <summary>
    /// There are no parameters, so callers use this template directly as the route.
    /// </summary>
    public const string RouteTemplate = "api/permission-groups";

    /// <summary>
    /// Record type representing a search result.
    /// </summary>
    /// <param name="Id">The ID of the permission group.</param>
    /// <param name="Name">The Name of the permission group.</param>
    /// <param name="NumberOfUsers">Number of users in the group.</param>
    public record PermissionGroup(Guid Id, string Name, int NumberOfUsers);
}
