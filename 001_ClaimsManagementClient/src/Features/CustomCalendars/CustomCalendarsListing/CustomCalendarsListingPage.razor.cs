/*
 * Shows a tenant's custom calendars to platform or tenant administrators and links to each
 * calendar's page and to a creation page. Nothing happens until the cascaded active tenant is
 * non-null. After that, every parameter update first guards against a tenant switch and then
 * re-checks permissions. The calendar list is fetched through the mediator only on the first pass,
 * which also sets the breadcrumbs. The navigation helpers build routes from the tenant identifier
 * in the URL.
 */
using ClaimsManagement.Client.Features.Permissions;
using ClaimsManagement.Shared.Features.CustomCalendars.CustomCalendarsListing;
using ClaimsManagement.Languages.General;
using ClaimsManagement.Languages.Features.CustomCalendars;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Client.Infrastructure.FeatureFlags;
using ClaimsManagement.Client.State;
using ClaimsManagement.Shared.Features.Permissions;
using MediatR;

namespace ClaimsManagement.Client.Features.CustomCalendars.CustomCalendarsListing;

[Authorize]
[Route("/{TenantIdentifier}/calendars")]
public partial class CustomCalendarsListingPage : ComponentBase
{
    [CascadingParameter] private TenantSettingMapping? ActiveTenant { get; set; }
    [Parameter] public string TenantIdentifier { get; set; } = string.Empty;
    [Inject] private IFeatureFlagService FeatureFlagService { get; set; } = null!;
    [Inject] private BreadcrumbsState BreadcrumbsState { get; set; } = null!;
    [Inject] private IPermissionsService PermissionsService { get; set; } = null!;
    [Inject] private NavigationManager NavManager { get; set; } = null!;
    [Inject] private IMediator Mediator { get; set; } = null!;

    private bool _isLoading { get; set; } = true;
    private string _searchTerm = string.Empty;
    /// <summary>
    /// Holds the first tenant id this page saw, so a later tenant change can be detected.
    /// </summary>
    private Guid? _cachedTenantKey;
    private ICollection<GetCustomCalendarsListingRequest.CustomCalendar>? _customCalendars;
    
    protected override async Task OnParametersSetAsync()
    {
        if (ActiveTenant is not null)
        {
            // The `??=` assigns only while the cache is null, so on the first pass the comparison
            // is false; e.g. cached A, then active B gives A != B and a redirect home.
            if ((_cachedTenantKey ??= ActiveTenant.Id) != ActiveTenant.Id)
            {
                NavigateToHomePage();
                return;
            }

            await GetPermissions();
            
            // `_isLoading` starts true and is cleared after the first load, so calendars and
            // breadcrumbs load once while permissions are re-checked on every parameter update.
            if (_isLoading)
            {
                await GetCalendars();
                BreadcrumbsState.SetCurrentPage(Breadcrumbs.CustomCalendars, Breadcrumbs.Config);
                _isLoading = false;
            }
        }
    }

    private async Task GetPermissions()
    {
        var permission = await PermissionsService.GetPermissionsForTenant(ActiveTenant!);
        // Only platform and tenant administrators may stay; others are sent home, though
        // loading still continues after the redirect.
        if (permission.UserType is not UserType.PlatformAdmin and not UserType.TenantAdmin)
        {
            NavigateToHomePage();
        }
    }

    private async Task GetCalendars()
    {
        // The current search term is sent as the request's filter.
        var request = new GetCustomCalendarsListingRequest(_searchTerm);
        var response = await Mediator.Send(request);
        // On failure `_customCalendars` keeps its previous value, which is null on the first load.
        if (response.IsSuccess)
        {
            _customCalendars = response.Payload;
        }
    }

    private void NavigateToCustomCalendar(GetCustomCalendarsListingRequest.CustomCalendar customCalendar)
    {
        NavManager.NavigateTo($"/{TenantIdentifier}/calendar/{customCalendar.Id}");
    }

    private void NavigateToCreateCustomCalendar()
    {
        NavManager.NavigateTo($"/{TenantIdentifier}/calendar/create");
    }

    private void NavigateToHomePage()
    {
        NavManager.NavigateTo($"/{TenantIdentifier}");
    }
}
