/*
 * Razor component for the tenant dashboard that decides which of two home views to show, claims or
 * settlements, and loads their data. OnInitializedAsync sets the breadcrumb and reads the
 * rescheduling flag once. Each parameter pass waits until the cascaded tenant matches the route,
 * then loads once per tenant Id. A load fetches permissions, the signed-in user and the
 * settlements flag together, derives the mode fields from them and, unless the user has neither
 * permission kind, sends one MediatR home-data request. The mode toggle later re-runs only that
 * last request.
 */
using ClaimsManagement.Client.Features.Home.Claims;
using ClaimsManagement.Client.Features.Home.Settlements;
using ClaimsManagement.Client.Features.Home.Shared;
using ClaimsManagement.Client.Features.Permissions;
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Client.Infrastructure.FeatureFlags;
using ClaimsManagement.Client.Infrastructure.Toast;
using ClaimsManagement.Client.State;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Home.Claims;
using ClaimsManagement.Shared.Features.Home.Settlements;
using ClaimsManagement.Shared.Features.Home.Shared;
using ClaimsManagement.Shared.Features.Permissions;
using ClaimsManagement.Shared.Infrastructure.FeatureFlags;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;

namespace ClaimsManagement.Client.Features.Home;

[Route("/{TenantIdentifier}/")]
[Authorize]
public partial class HomePage
{
    /// <summary>
    /// Set back to true at the start of every parameter pass, and cleared only on a pass where the
    /// cascaded tenant matches the route.
    /// </summary>
    private bool _isLoading = true;
    /// <summary>
    /// The tenant HandleInitialPageLoad last loaded for; later parameter changes with the same
    /// tenant then skip the permission, flag and data fetch.
    /// </summary>
    private Guid? _cachedTenantKey;
    /// <summary>
    /// Chooses the settlements request in PopulateHomePageData. A load sets it only when
    /// settlements are enabled and the user has settlements but no claims permissions; the toggle
    /// can change it.
    /// </summary>
    private bool _inSettlementsMode;
    /// <summary>
    /// True only when settlements are enabled and the user has both claims and settlements
    /// permissions.
    /// </summary>
    private bool _showModePicker;
    /// <summary>
    /// Raised only around a toggle-driven refetch, not during the first load.
    /// </summary>
    private bool _isFetchingNewData;
    private string _firstName;

    /// <summary>
    /// Both stay null until a fetch succeeds; a failed refetch keeps the earlier values.
    /// </summary>
    private HomeData _homeData;
    private Shared.Activity.ActivityData[] _activities;
    private UserType _userType;
    /// <summary>
    /// Read once on initialisation, so a later tenant switch does not refresh it.
    /// </summary>
    private bool _canRescheduleAgreements;
    
    [CascadingParameter]
    private TenantSettingMapping ActiveTenant { get; set; }

    [CascadingParameter]
    private Task<AuthenticationState> AuthenticationStateTask { get; set; }

    [Parameter]
    public string TenantIdentifier { get; set; }

    [Inject]
    private BreadcrumbsState BreadcrumbsState { get; set; }

    [Inject]
    private IFeatureFlagService FeatureFlagService { get; set; }

    [Inject]
    private IPermissionsService PermissionsService { get; set; }

    [Inject]
    private EnableToastService ToastService { get; set; }

    [Inject]
    private IMediator Mediator { get; set; }

    [Inject]
    private NavigationManager NavManager { get; set; }

    protected override async Task OnInitializedAsync()
    {
        BreadcrumbsState.SetCurrentPage(Languages.General.Breadcrumbs.Dashboard, Languages.General.Breadcrumbs.Dashboard);
        _canRescheduleAgreements = await FeatureFlagService.IsEnabled(FeatureFlagNames.ReschedulingAgreements);
    }

    /// <summary>
    /// Can run again when cascading or route values change; only a run with a tenant other than
    /// the one loaded for fetches data.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        _isLoading = true;

        // On a tenant switch the layout cascades the new tenant before the address names it, and
        // calls go out for the tenant in the address, so loading waits until both agree.
        if (ActiveTenant != null && ActiveTenant.TenantIdentifier == TenantIdentifier)
        {
            // A null cached key never equals a Guid, so the first matching pass always loads.
            if (_cachedTenantKey != ActiveTenant.Id)
            {
                await HandleInitialPageLoad();
            }

            _isLoading = false;
        }
    }

    private async Task HandleInitialPageLoad()
    {
        // A load still running when the tenant changes counts for the tenant it started for.
        var tenantKey = ActiveTenant.Id;
        // Both calls start before any await so they run alongside the cascaded authentication
        // task; if any of the three throws, the tenant key is not recorded and the next matching
        // pass tries again.
        Task<UserPermissions> permissionsTask = PermissionsService.GetPermissionsForTenant(ActiveTenant);
        Task<bool> settlementsEnabledTask = FeatureFlagService.IsEnabled(FeatureFlagNames.EnableSettlements);
        await Task.WhenAll(permissionsTask, AuthenticationStateTask, settlementsEnabledTask);

        _userType = permissionsTask.Result.UserType;

        // With the flag on, claims and settlements permissions both give a picker in claims mode,
        // and settlements alone gives settlements mode with no picker. With the flag off, both
        // stay false, so the claims request is used.
        _showModePicker = settlementsEnabledTask.Result && permissionsTask.Result is
        {
            HasAnyClaimsPermissions: true,
            HasAnySettlementsPermissions: true
        };

        _inSettlementsMode = settlementsEnabledTask.Result && permissionsTask.Result is
        {
            HasAnyClaimsPermissions: false,
            HasAnySettlementsPermissions: true
        };

        // Takes the text before the first space, so a name "A B" gives "A"; no identity or name
        // gives null.
        _firstName = AuthenticationStateTask.Result.User.Identity?.Name?.Split(' ')[0];

        UserPermissions permissions = permissionsTask.Result;

        // Matches when at least one permission kind is true; a user with neither gets no data
        // request, and the home data stays null.
        if (permissions is not { HasAnyClaimsPermissions: false, HasAnySettlementsPermissions: false })
        {
            await PopulateHomePageData();
        }

        // Recorded even when the data request failed and only raised a toast, so that tenant is
        // not fetched again by later parameter passes.
        _cachedTenantKey = tenantKey;
    }

    private async Task PopulateHomePageData()
    {
        Result<HomeData> homeDataResult = _inSettlementsMode
            ? await Mediator.Send(new SettlementsHomeDataRequest())
            : await Mediator.Send(new ClaimsHomeDataRequest());

        if (homeDataResult.IsSuccess && homeDataResult.Payload is not null)
        {
            _homeData = homeDataResult.Payload;
            // A null activity list leaves _activities null; otherwise each entry is copied into
            // the client-side ActivityData record.
            _activities = _homeData.ActivityData?.Select(a =>
                new Shared.Activity.ActivityData(a.TimeStamp, a.Type, a.Item, a.Person, a.UrlData, a.Id, a.ActivityMetaData)).ToArray();
        }
        else
        {
            ToastService.RaiseError(Languages.Features.Home.HomePage.UnableToRetrieveHomepageDataMessage);
        }
    }

    private async Task HandleToggleStateChanged(string selectedState)
    {
        // "1" selects settlements and any other value selects claims; the field is set first
        // because PopulateHomePageData reads it.
        _inSettlementsMode = selectedState == "1";
        _isFetchingNewData = true;
        await PopulateHomePageData();
        _isFetchingNewData = false;
    }
}
