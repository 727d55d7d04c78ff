/*
 * Blazor page that lists a tenant's permission groups and links to viewing or creating one. Each
 * time parameters are set while a tenant is active, it first checks the user's type through the
 * permissions service and then loads the groups through the mediator. The first tenant seen is
 * remembered, and a later change of the cascaded tenant sends the user to the tenant home page
 * instead of reloading the list.
 */
using ClaimsManagement.Client.Features.Permissions;
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Client.State;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Permissions;
using ClaimsManagement.Shared.Features.PermissionGroupsListing;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace ClaimsManagement.Client.Features.PermissionGroupsListing;

[Authorize]
[Route("/{TenantIdentifier}/permission-groups")]
public partial class PermissionGroupsListingPage
{
    [Inject]
    private BreadcrumbsState BreadcrumbsState { get; set; } = default!;

    [Inject]
    private IPermissionsService PermissionsService { get; set; } = default!;

    [Inject]
    private NavigationManager NavManager { get; set; } = default!;

    [Inject]
    private IMediator Mediator { get; set; } = default!;

    [CascadingParameter]
    private TenantSettingMapping ActiveTenant { get; set; }

    [Parameter]
    public string? TenantIdentifier { get; set; }

    private bool IsInitiallyLoading { get; set; } = true;
    private bool _isLoading = false;
    private Guid? _cachedTenantKey;
    private ICollection<GetPermissionGroupsRequest.PermissionGroup> _permissionGroups;
    /// <summary>
    /// One request instance is reused for every load.
    /// </summary>
    private readonly GetPermissionGroupsRequest _getPermissionGroupsRequest = new();

    protected override void OnInitialized()
    {
        BreadcrumbsState.SetCurrentPage(Languages.General.Breadcrumbs.PermissionGroups, Languages.General.Breadcrumbs.Config);
    }

    protected override async Task OnParametersSetAsync()
    {
        if (ActiveTenant != null)
        {
            // The ??= stores the tenant id on the first call, so the comparison is false then; for
            // example, tenant A sets the key to A, and a later switch to tenant B compares A with
            // B and navigates home.
            if ((_cachedTenantKey ??= ActiveTenant.Id) != ActiveTenant.Id)
            {
                NavigateToHomePage();
                return;
            }
            await GetPermissions();
            await GetPermissionGroupsListing();
        }
    }

    private async Task GetPermissions()
    {
        _isLoading = true;
        // With no cached permissions, the default User type fails the check below,
        // which sends the user away.
        UserPermissions userPermissions = await PermissionsService.GetPermissionsForTenant(ActiveTenant);
        // Only Platform Admin or Tenant Admin are allowed in this page
        if(userPermissions.UserType is not (UserType.PlatformAdmin or UserType.TenantAdmin))
        {
            NavigateToHomePage();
        }
        _isLoading = false;
    }

    private async Task GetPermissionGroupsListing()
    {
        _isLoading = true;
        var result = await Mediator.Send(_getPermissionGroupsRequest);
        if (result.IsSuccess)
        {
            // On a failed result the previous list stays in place, or null on the first load.
            _permissionGroups = result.Payload;
        }
        // Cleared after the first load attempt, whether it succeeded or not.
        IsInitiallyLoading = false;
        _isLoading = false;
    }

    private void NavigateToPermissionGroup(GetPermissionGroupsRequest.PermissionGroup permissionGroup)
    {
        // With forceLoad false the navigation stays inside the client app and does not reload the
        // whole page.
        NavManager.NavigateTo($"/{TenantIdentifier}/permission-group/{permissionGroup.Id}", forceLoad: false);
    }

    private void NavigateToHomePage()
    {
        NavManager.NavigateTo($"/{TenantIdentifier}", forceLoad: false);
    }

    private void CreatePermissionGroup()
    {
        NavManager.NavigateTo($"/{TenantIdentifier}/permission-group/create", forceLoad: false);
    }
}
