/*
 * Page code that lists workflow groups for the active tenant and lets only tenant and platform
 * administrators stay. Each time parameters are set, it records the first tenant id it sees and
 * sends the user home if the cascaded tenant later differs. Otherwise it checks permissions, then
 * loads groups through MediatR using the current search term. The navigation helpers build
 * tenant-prefixed routes for opening or creating a group.
 */
using ClaimsManagement.Client.Features.Permissions;
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Shared.Features.Permissions;
using ClaimsManagement.Shared.Features.Workflow.ApprovalWorkflowAndWorkflowGroupsListing.WorkflowGroupsListing;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace ClaimsManagement.Client.Features.Workflow.ApprovalWorkflowAndWorkflowGroupsListing.WorkflowGroupsListing;

[Authorize]
public partial class WorkflowGroupsListing
{
    [Inject]
    private IPermissionsService PermissionsService { get; set; } = default!;

    [Inject]
    private NavigationManager NavManager { get; set; } = default!;

    [Inject]
    private IMediator Mediator { get; set; } = default!;

    [CascadingParameter]
    private TenantSettingMapping? ActiveTenant { get; set; }

    [Parameter]
    public string TenantIdentifier { get; set; } = string.Empty;

    private bool _errorGettingWorkflowGroups;

    private string _searchTerm = string.Empty;
    private ICollection<SearchWorkflowGroupsRequest.WorkflowGroup> _workflowGroups = new List<SearchWorkflowGroupsRequest.WorkflowGroup>();
    /// <summary>
    /// Holds the id of the first tenant this component saw and stays null until ActiveTenant first
    /// arrives.
    /// </summary>
    private Guid? _cachedTenantKey;

    protected override async Task OnParametersSetAsync()
    {
        if (ActiveTenant != null)
        {
            if (_cachedTenantKey == null)
            {
                _cachedTenantKey = ActiveTenant.Id;
            }
            else if (_cachedTenantKey != ActiveTenant.Id)
            {
                // Returning here skips loading permissions and groups for a tenant the page was
                // not first opened under.
                NavigateToHomePage();
                return;
            }

            await GetPermissions();
            await GetWorkflowGroupsListing();
        }
    }

    private async Task GetPermissions()
    {
        var permissions = await PermissionsService.GetPermissionsForTenant(ActiveTenant!);

        // Only tenant administrators and platform administrators may stay; every other user
        // type is redirected.
        if (permissions.UserType is not (UserType.TenantAdmin or UserType.PlatformAdmin))
        {
            NavigateToHomePage();
        }
    }

    private async Task GetWorkflowGroupsListing()
    {
        var request = new SearchWorkflowGroupsRequest(_searchTerm);
        var workflowGroupsResult = await Mediator.Send(request);

        // On failure only the flag changes, and _workflowGroups keeps its earlier contents, so
        // previously loaded groups stay in place.
        _errorGettingWorkflowGroups = !workflowGroupsResult.IsSuccess;

        if (workflowGroupsResult.IsSuccess)
        {
            _workflowGroups = workflowGroupsResult.Payload;
        }
    }

    private void NavigateToHomePage()
    {
        // Builds the path from the route parameter rather than the cascaded tenant, so a
        // TenantIdentifier of "t1" gives "/t1".
        NavManager.NavigateTo($"/{TenantIdentifier}", forceLoad: false);
    }

    private void NavigateToWorkflowGroup(SearchWorkflowGroupsRequest.WorkflowGroup workflowGroup)
    {
        // ActiveTenant must be set here: tenant "t1" and a group whose Id is X give
        // "/t1/workflow/groups/X".
        NavManager.NavigateTo($"/{ActiveTenant!.TenantIdentifier}/workflow/groups/{workflowGroup.Id}", forceLoad: false);
    }

    private void CreateWorkflowGroup()
    {
        NavManager.NavigateTo($"/{ActiveTenant!.TenantIdentifier}/workflow/groups/create", forceLoad: false);
    }
}
