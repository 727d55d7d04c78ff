/*
 * MediatR request that carries a create-form permission group, is answered with a boolean Result,
 * and exposes its route.
 */
using MediatR;

namespace ClaimsManagement.Shared.Features.PermissionGroups.CreatePermissionGroup;

public record CheckDuplicatePermissionGroupNamesOnCreateRequest(PermissionGroup PermissionGroup) : IRequest<Result<bool>>
{
    public const string RouteTemplate = "api/permission-group/check-duplicate-names-on-create";
}
