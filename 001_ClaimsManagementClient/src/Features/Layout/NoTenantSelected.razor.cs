/*
 * Serves the root route "/" inside the layout. It shows a heading until the layout cascades an
 * active tenant, then redirects to that tenant's root URL on the next parameter set.
 */
using ClaimsManagement.Client.Features.Permissions;
using ClaimsManagement.Client.Features.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;

namespace ClaimsManagement.Client.Features.Layout;

[Authorize]
[Route("/")]
public class NoTenantSelected : ComponentBase
{
    [CascadingParameter] public Task<AuthenticationState> AuthenticationStateTask { get; set; } = default!;
    [CascadingParameter] private TenantSettingMapping ActiveTenant { get; set; } = default!;

    [Inject] private NavigationManager NavManager { get; set; } = default!;
    [Inject] private IPermissionsService PermissionsService { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<h3>No Tenant Selected</h3>");
    }

    protected override void OnParametersSet()
    {
        // ActiveTenant stays null until the picker reports a tenant, so the heading remains in
        // that case.
        if (ActiveTenant != null)
        {
            NavManager.NavigateTo($"/{ActiveTenant.TenantIdentifier}", forceLoad: false, replace: false);
        }
    }
}
