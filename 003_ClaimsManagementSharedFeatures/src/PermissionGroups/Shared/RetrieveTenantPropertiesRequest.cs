using MediatR;

namespace ClaimsManagement.Shared.Features.PermissionGroups.Shared;

/// <summary>
/// Request type for retrieving tenant permission group properties.
/// </summary>
public record RetrieveTenantPropertiesRequest() : IRequest<Result<RetrieveTenantPropertiesRequest.TenantProperties>>
{
    /// <summary>
    /// There is no tenant segment here, unlike the permissions routes.
    /// </summary>
    public const string RouteTemplate = "api/permission-group/tenant-properties";

    /// <summary>
    /// Record type representing a tenant permission group properties result.
    /// </summary>
    /// <param name="ClaimsEnabled">True if the tenant, has Claims enabled.</param>
    /// <param name="SettlementsEnabled">True if the tenant, has Settlements enabled.</param>
    public record TenantProperties(bool ClaimsEnabled, bool SettlementsEnabled);
}
