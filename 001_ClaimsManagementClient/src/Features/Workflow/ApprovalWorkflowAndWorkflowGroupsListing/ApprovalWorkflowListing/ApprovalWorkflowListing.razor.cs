/*
 * Code-behind for a page that lists a tenant's approval workflows to authorized users. Each time
 * parameters are set and a tenant is present, it pins the first tenant id it sees and sends the
 * user home if that tenant later changes. It then checks the user's permissions and loads the
 * workflow list through MediatR. Only tenant and platform admins are kept on the page; other users
 * are redirected to the tenant home page. The remaining methods build navigation routes from the
 * tenant identifier for opening or creating a workflow.
 */
using Enable.Design.Grids.Listing;
using ClaimsManagement.Client.Features.Permissions;
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Client.Infrastructure.FeatureFlags;
using ClaimsManagement.Shared.Features.Permissions;
using ClaimsManagement.Shared.Features.Workflow.ApprovalWorkflowAndWorkflowGroupsListing.ApprovalWorkflowListing;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using static ClaimsManagement.Shared.Features.Workflow.ApprovalWorkflowAndWorkflowGroupsListing.ApprovalWorkflowListing.SearchApprovalWorkflowsRequest;

namespace ClaimsManagement.Client.Features.Workflow.ApprovalWorkflowAndWorkflowGroupsListing.ApprovalWorkflowListing;

[Authorize]
public partial class ApprovalWorkflowListing
{
    [Inject] private IFeatureFlagService FeatureFlagService { get; set; } = null!;
    [Inject] private IPermissionsService PermissionsService { get; set; } = null!;
    [Inject] private NavigationManager NavManager { get; set; } = null!;
    [Inject] private IMediator Mediator { get; set; } = null!;

    private string _searchTerm = string.Empty;

    /// <summary>
    /// Set from the first non-null ActiveTenant and never cleared, so it records the tenant the
    /// page was opened under.
    /// </summary>
    private Guid? _cachedTenantKey;
    private bool _isLoading;
    private ICollection<ApprovalWorkflow>? _approvalWorkflows;

    [CascadingParameter] private TenantSettingMapping? ActiveTenant { get; set; }
    [Parameter] public string? TenantIdentifier { get; set; }


    protected override async Task OnParametersSetAsync()
    {
        if (ActiveTenant is not null)
        {
            // ??= stores the id on the first pass, and later passes compare against it. Example:
            // the page is opened under tenant A, the cascade switches to tenant B, A != B, so the
            // page leaves for the home page without reloading anything.
            if ((_cachedTenantKey ??= ActiveTenant.Id)
                != ActiveTenant.Id)
            {
                NavigateToHomePage();
                return;
            }

            await GetPermissions();

            await GetApprovalWorkflowsListing();
        }
    }

    private async Task GetPermissions()
    {
        // _isLoading covers only the permission lookup. It is not set around the workflow search.
        _isLoading = true;

        var permission = await PermissionsService.GetPermissionsForTenant(ActiveTenant!);

        // Only TenantAdmin and PlatformAdmin stay on the page. Any other user type is sent back to the
        // tenant home page.
        if (permission.UserType is not UserType.TenantAdmin
            and not UserType.PlatformAdmin)
        {
            NavigateToHomePage();
        }

        _isLoading = false;
    }


    private async Task GetApprovalWorkflowsListing()
    {
        // Searches with the current _searchTerm, which starts empty, so the first load asks for
        // every match of an empty term.
        var request = new SearchApprovalWorkflowsRequest(_searchTerm);

        var result = await Mediator.Send(request);

        // On failure the previous list is kept and no rerender is requested.
        if (result.IsSuccess)
        {
            _approvalWorkflows = result.Payload;
            // Requests a rerender so the page shows the newly assigned list.
            StateHasChanged();
        }
    }

    private void NavigateToApprovalWorkflow(ApprovalWorkflow approvalWorkflow)
    {
        // The route has the form /{tenant identifier}/workflow/{workflow id}.
        NavManager.NavigateTo($"/{ActiveTenant!.TenantIdentifier}/workflow/{approvalWorkflow.Id}");
    }
    
    private void NavigateToHomePage()
    {
        NavManager.NavigateTo("/" + ActiveTenant!.TenantIdentifier);
    }

    private void CreateApprovalWorkflow()
    {
        NavManager.NavigateTo(ActiveTenant!.TenantIdentifier + "/workflow/create");
    }
}
