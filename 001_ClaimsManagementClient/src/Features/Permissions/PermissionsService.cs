/*
 * Loads a user's permissions for one tenant at a time through the mediator and keeps them with the
 * tenant key they belong to. A fetch happens only when the key differs from the cached one, and
 * the cache is replaced only on success. After a failed fetch, callers therefore get the previous
 * tenant's permissions or the default. The semaphore is static, so all instances share it.
 */
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Permissions;
using MediatR;
using Microsoft.AspNetCore.Components;

namespace ClaimsManagement.Client.Features.Permissions;

/// <summary>
/// Caches one tenant's permissions. Until a fetch succeeds, callers get a default with every
/// permission false and the User type.
/// </summary>
public class PermissionsService : IPermissionsService
{
    private IMediator _mediator;
    private UserPermissions _permissionsForTenant;
    private Guid? _cachedTenantKey;
    private static readonly SemaphoreSlim SemaphoreSlim = new SemaphoreSlim(1, 1);

    [CascadingParameter]
    private TenantSettingMapping ActiveTenant { get; set; }

    public PermissionsService(IMediator mediator)
    {
        _mediator = mediator;
        _permissionsForTenant = new UserPermissions(hasAnyClaimsPermissions: false, hasClaimsWritePermission: false, hasAnySettlementsPermissions: false, hasSettlementsWritePermission: false, userType: UserType.User);
    }

    private async Task<Result> UpdatePermissions(Guid tenantKey)
    {
        // Holding the lock across the check and the fetch keeps two concurrent calls for a new
        // tenant from both sending a request once the first has succeeded. Every return path
        // releases it.
        await SemaphoreSlim.WaitAsync();
        if (_cachedTenantKey == tenantKey)
        {
            SemaphoreSlim.Release();
            return Result.Success();
        }

        var request = new GetUserPermissionsForTenantRequest(tenantKey);
        var userPermissionsResult = await _mediator.Send(request);

        if (userPermissionsResult.IsError)
        {
            SemaphoreSlim.Release();
            return Result.Error();
        }

        _permissionsForTenant = userPermissionsResult.Payload;
        _cachedTenantKey = tenantKey;
        SemaphoreSlim.Release();
        return Result.Success();
    }

    public async Task<UserPermissions> GetPermissionsForTenant(TenantSettingMapping activeTenant)
    {
        // A null tenant skips the fetch and returns whatever is cached.
        if (activeTenant != null)
        {
            await UpdatePermissions(activeTenant.Id);
        }
        return _permissionsForTenant;
    }
}
