/*
 * Provides the authorized shell around every routed page: a header with navigation and tenant
 * picker, a main area that cascades the active tenant to the page body, and a toast host. The
 * route value TenantIdentifier is read on each parameter set. When the picker reports a tenant,
 * the layout reloads permissions for it, rebuilds the navigation links from those permissions and
 * feature flags, and navigates to the tenant's root URL if the identifier changed. Breadcrumb
 * state is shared through an injected object whose OnChange event triggers re-rendering until
 * disposal.
 */
using ClaimsManagement.Client.Features.Layout.Notifications;
using ClaimsManagement.Client.Features.Permissions;
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Client.Infrastructure;
using ClaimsManagement.Client.Infrastructure.FeatureFlags;
using ClaimsManagement.Client.State;
using ClaimsManagement.Languages.General;
using ClaimsManagement.Shared.Extensions;
using ClaimsManagement.Shared.Features.Permissions;
using ClaimsManagement.Shared.Infrastructure.FeatureFlags;
using Blazored.Toast;
using Blazored.Toast.Configuration;
using Enable.Design.Layout.Navigation;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.JSInterop;
using ClaimsManagement.Client.Features.Layout.TenantSelection;

namespace ClaimsManagement.Client.Features.Layout;

[Authorize]
public class MainLayout : LayoutComponentBase, IDisposable
{
    [CascadingParameter] public Task<AuthenticationState> AuthenticationStateTask { get; set; } = default!;

    [Inject] private INotificationService Notifications { get; set; } = default!;
    [Inject] private IJSRuntime JsRuntime { get; set; } = default!;
    [Inject] private IFeatureFlagService FeatureFlagService { get; set; } = default!;
    [Inject] private NavigationManager NavManager { get; set; } = default!;
    [Inject] private BreadcrumbsState BreadcrumbsState { get; set; } = default!;
    [Inject] private HeaderSettings HeaderSettings { get; set; } = default!;
    [Inject] private IPermissionsService PermissionService { get; set; } = default!;

    /// <summary>
    /// Replaced as a whole by GetPermissions and read by BuildRenderTree; it starts empty, so the
    /// header shows no links until a tenant has been chosen.
    /// </summary>
    private List<NavigationLink> _navigationLinks = [];
    /// <summary>
    /// Comes from the route first and is later overwritten by the picker's choice; it also prefixes
    /// every generated link.
    /// </summary>
    private string _tenantIdentifier = "";
    private TenantSettingMapping _activeTenant = default!;
    private TenantPicker? _tenantPicker;
    /// <summary>
    /// Null until the first tenant arrives, so the first picker callback always passes the
    /// duplicate check in UpdateActiveTenant.
    /// </summary>
    private Guid? _currentTenantKey;
    /// <summary>
    /// Set by GetPermissions and read later by SetUpFullStory, so it reflects the last tenant whose
    /// permissions were loaded.
    /// </summary>
    private UserType _userType = default!;

    /// <summary>
    /// Sequence numbers are fixed literals so Blazor can diff successive renders; keep them unique
    /// and stable when adding elements.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "header");
        builder.OpenComponent<Enable.Design.Layout.Navigation.Navigation>(1);
        builder.AddComponentParameter(2, "NavigationLinks", _navigationLinks);
        builder.AddComponentParameter(3, "EnableAppsUrl", HeaderSettings.EnableAppsUrl);
        builder.AddComponentParameter(4, "CurrentPageName", BreadcrumbsState.CurrentPage);
        builder.AddComponentParameter(5, "CurrentArea", BreadcrumbsState.Area);
        builder.CloseComponent();
        builder.AddMarkupContent(6, "\n    ");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "fixed flex items-center\ttop-0 right-0 h-16 z-[1000]");
        // The picker is only rendered for an authenticated user, inside AuthorizeView's child
        // content.
        builder.OpenComponent<AuthorizeView>(9);
        builder.AddAttribute(10, "ChildContent", (RenderFragment<AuthenticationState>)(context => pickerBuilder =>
        {
            pickerBuilder.OpenComponent<TenantPicker>(11);
            // The picker reports its selection back through UpdateActiveTenant, which drives
            // permission loading and navigation.
            pickerBuilder.AddComponentParameter(12, "OnTenantChanged",
                EventCallback.Factory.Create<TenantSettingMapping>(this, UpdateActiveTenant));
            pickerBuilder.AddComponentParameter(13, "TenantIdentifier", _tenantIdentifier);
            pickerBuilder.AddComponentReferenceCapture(14, picker => _tenantPicker = (TenantPicker)picker);
            pickerBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(15, "\n        ");
        builder.OpenComponent<Enable.Design.Layout.HubSwitcher>(16);
        builder.AddComponentParameter(17, "AppUrl", HeaderSettings.EnableAppsUrl);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(18, "\n");
        builder.OpenElement(19, "main");
        builder.AddAttribute(20, "class", "flex flex-col h-[calc(100%-4rem)]");
        // Pages, including NoTenantSelected, receive _activeTenant as a cascading
        // TenantSettingMapping; it is default until the picker reports a tenant.
        builder.OpenComponent<CascadingValue<TenantSettingMapping>>(21);
        builder.AddComponentParameter(22, "Value", _activeTenant);
        builder.AddComponentParameter(23, "ChildContent", (RenderFragment)(bodyBuilder => bodyBuilder.AddContent(24, Body)));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(25, "\n\n");
        builder.OpenComponent<BlazoredToasts>(26);
        builder.AddComponentParameter(27, "Position", ToastPosition.BottomLeft);
        builder.AddComponentParameter(28, "Timeout", 10);
        builder.AddComponentParameter(29, "MaxToastCount", 4);
        builder.CloseComponent();
    }

    /// <summary>
    /// Any change to breadcrumbs re-renders the layout so the header's page name and area stay
    /// current.
    /// </summary>
    protected override void OnInitialized() =>
        BreadcrumbsState.OnChange += StateHasChanged;

    /// <summary>
    /// Unsubscribing stops the shared breadcrumb state from calling StateHasChanged on a disposed
    /// component.
    /// </summary>
    public void Dispose() =>
        BreadcrumbsState.OnChange -= StateHasChanged;

    protected override async Task OnParametersSetAsync()
    {
        // Body.Target is the object the body delegate was bound to; when that is a RouteView with
        // route values, its TenantIdentifier value is copied into the field.
        if (Body.Target is RouteView { RouteData.RouteValues: not null } routeData &&
            routeData.RouteData.RouteValues.TryGetValue("TenantIdentifier", out var tenantId))
        {
            // A null route value yields null here, because default for string is null.
            _tenantIdentifier = tenantId?.ToString() ?? default;
        }

        // Runs on every parameter set, so Notifications.Start is called again on each new set of
        // parameters while the flag is on.
        var isNotificationsEnabled = await FeatureFlagService.IsEnabled(FeatureFlagNames.EnableNotifications);

        if (isNotificationsEnabled && Notifications != null)
        {
            await Notifications.Start();
        }
    }

    /// <summary>
    /// A callback for the tenant already active returns at once. If the new tenant's identifier
    /// differs from the current one, permissions are loaded, the app navigates to "/{identifier}"
    /// and the user is identified in FullStory; permissions are then loaded once more after the
    /// block.
    /// </summary>
    private async Task UpdateActiveTenant(TenantSettingMapping tenant)
    {
        if (_currentTenantKey == tenant.Id)
            return;

        _activeTenant = tenant;
        _currentTenantKey = tenant.Id;
        if(_tenantIdentifier != _activeTenant?.TenantIdentifier)
        {
            _tenantIdentifier = _activeTenant?.TenantIdentifier;
            await GetPermissions();
            NavManager.NavigateTo($"/{_activeTenant?.TenantIdentifier}", forceLoad: false, replace: false);
            SetUpFullStory();
        }
        _tenantIdentifier = _activeTenant?.TenantIdentifier;
        await GetPermissions();
    }

    /// <summary>
    /// The dashboard link is always first. If the user has neither claims nor settlements
    /// permissions, the method returns before assigning _navigationLinks or _userType, so the
    /// previous links and user type remain.
    /// </summary>
    private async Task GetPermissions()
    {
        List<NavigationLink> navigationLinks =
            [
                new NavigationLink(Breadcrumbs.Dashboard, $"/{_tenantIdentifier}", false)
            ];

        var permissions = await PermissionService.GetPermissionsForTenant(_activeTenant);

        var enableSettlements = await FeatureFlagService.IsEnabled(FeatureFlagNames.EnableSettlements);

        if (!permissions.HasAnyClaimsPermissions && !permissions.HasAnySettlementsPermissions)
            return;

        if (permissions.HasAnyClaimsPermissions)
        {
            navigationLinks.Add(await GetClaimsLinks(permissions));
        }

        // Settlements links need both the EnableSettlements flag and a settlements permission;
        // claims links need only the permission.
        if (enableSettlements && permissions.HasAnySettlementsPermissions)
        {
            navigationLinks.Add(await GetSettlementsLinks(permissions));
        }

        _userType = permissions.UserType;
        // Only the two admin user types get the configuration menu.
        if (permissions.UserType is UserType.PlatformAdmin or UserType.TenantAdmin)
        {
            navigationLinks.Add(GetConfigLinks(permissions.UserType));
        }

        _navigationLinks = navigationLinks;
    }

    /// <summary>
    /// SortedDictionary orders menu entries by their localized label text, not by insertion order,
    /// and Add throws if two labels are equal. A Collaborator with write permission gets Listing
    /// and Generation only, because Agreements and Payments both exclude that user type.
    /// </summary>
    private async Task<NavigationLink> GetClaimsLinks(UserPermissions permissions)
    {
        SortedDictionary<string, string> claimsLinks = new()
        {
            { Breadcrumbs.Listing, $"{_tenantIdentifier}/claims-listing" }
        };

        if (permissions.HasClaimsWritePermission)
        {
            claimsLinks.Add(Breadcrumbs.Generation, $"{_tenantIdentifier}/generate");
        }

        if (permissions.UserType != UserType.Collaborator)
            claimsLinks.Add(Breadcrumbs.Agreements, $"{_tenantIdentifier}/claim-agreements-listing");

        var claimsPaymentsFeatureEnabled = await FeatureFlagService.IsEnabled(FeatureFlagNames.ClaimsPayments);
        if (claimsPaymentsFeatureEnabled
            && permissions.UserType != UserType.Collaborator 
            && permissions.HasClaimsWritePermission)
        {
            claimsLinks.Add(Breadcrumbs.Payments, $"{_tenantIdentifier}/claims-payments");
        }

        // Group entry with a default URL whose sub-items come from MenuItems.
        return new NavigationLink(Breadcrumbs.Claims, default, true)
        {
            MenuItems = claimsLinks
        };
    }

    /// <summary>
    /// Mirrors GetClaimsLinks but uses settlements write permission; its Payments entry is also
    /// gated by the ClaimsPayments flag.
    /// </summary>
    private async Task<NavigationLink> GetSettlementsLinks(UserPermissions permissions)
    {
        SortedDictionary<string, string> settlementsLinks = new()
        {
            { Breadcrumbs.Listing, $"{_tenantIdentifier}/settlements-listing" }
        };

        if (permissions.HasSettlementsWritePermission)
        {
            settlementsLinks.Add(Breadcrumbs.Generation, $"{_tenantIdentifier}/generate-settlements");
        }

        if (permissions.UserType != UserType.Collaborator)
        {
            settlementsLinks.Add(Breadcrumbs.Agreements, $"{_tenantIdentifier}/settlement-agreements-listing");
        }

        var settlementPaymentsFeatureEnabled = await FeatureFlagService.IsEnabled(FeatureFlagNames.ClaimsPayments);
        if (settlementPaymentsFeatureEnabled 
            && permissions.UserType != UserType.Collaborator 
            && permissions.HasSettlementsWritePermission)
        {
            settlementsLinks.Add(Breadcrumbs.Payments, $"{_tenantIdentifier}/settlements-payments");
        }

        return new NavigationLink(Breadcrumbs.Settlements, default, true)
        {
            MenuItems = settlementsLinks
        };
    }

    /// <summary>
    /// Admins get seven configuration entries; a PlatformAdmin gets an eighth for admin users.
    /// </summary>
    private NavigationLink GetConfigLinks(UserType userType)
    {
        var configLinks = new SortedDictionary<string, string>
        {
            { Breadcrumbs.ActivityLog, $"{_tenantIdentifier}/activity-listing" },
            { Breadcrumbs.Collaborators, $"{_tenantIdentifier}/collaborators" },
            { Breadcrumbs.PermissionGroups, $"{_tenantIdentifier}/permission-groups" },
            { Breadcrumbs.Settings, $"{_tenantIdentifier}/settings" },
            { Breadcrumbs.SettingsHierarchy, $"{_tenantIdentifier}/settings-hierarchy" },
            { Breadcrumbs.ApprovalWorkflow, $"{_tenantIdentifier}/workflow" },
            { Breadcrumbs.CustomCalendars, $"{_tenantIdentifier}/calendars" }
        };

        if (userType == UserType.PlatformAdmin)
        {
            configLinks.Add(Breadcrumbs.AdminUsers, $"{_tenantIdentifier}/admin-users");
        }

        return new NavigationLink(Breadcrumbs.Config, default, true)
        {
            MenuItems = configLinks
        };
    }

    /// <summary>
    /// Declared async void, so callers cannot await it and any exception is not returned to
    /// UpdateActiveTenant.
    /// </summary>
    private async void SetUpFullStory()
    {
        var state = await AuthenticationStateTask;

        var userName = state.User.Identity?.Name;
        var email = state.User.GetUserEmail();
        var userType = string.Empty;

        switch (_userType)
        {
            // Relies on the enum order: values from PlatformAdmin up to, but not including,
            // Collaborator are reported as "Owner". Any other value sends an empty type.
            case >= UserType.PlatformAdmin and < UserType.Collaborator:
                userType = "Owner";
                break;
            case UserType.Collaborator:
                userType = "Collaborator";
                break;
        }

        Console.WriteLine("FullStory user type: " + userType);
        // Calls a page-level JavaScript function named fsIdentify with email, display name and the
        // mapped user type.
        await JsRuntime.InvokeVoidAsync("fsIdentify", email, userName, userType);
    }
}
