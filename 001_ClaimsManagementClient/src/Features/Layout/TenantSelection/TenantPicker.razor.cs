/*
 * Loads the tenants the user belongs to and builds two lists from them: display entries for the
 * profile menu and tenant setting mappings. It then picks the active tenant. For a non-empty list,
 * GetTenants calls SetTenant before SetUser, and that order matters because SetUser embeds the
 * active tenant chosen by SetTenant in the user context. Every tenant choice goes through
 * TriggerOnTenantChanged, which raises OnTenantChanged with the mapping whose Id matches the
 * chosen tenant's key.
 */
using ClaimsManagement.Client.Extensions;
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Client.Infrastructure;
using ClaimsManagement.Languages.Features.Layout;
using ClaimsManagement.Shared.Extensions;
using ClaimsManagement.Shared.Features.Layout.TenantSelection;
using Enable.Design.Layout.ProfileMenu;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;

namespace ClaimsManagement.Client.Features.Layout.TenantSelection;

using MainLayout = ClaimsManagement.Languages.Features.Layout.MainLayout;

[Authorize]
public partial class TenantPicker : ComponentBase
{
    // inject

    [Inject] private NavigationManager NavManager { get; set; } = default!;
    [Inject] private HeaderSettings HeaderSettings { get; set; } = default!;

    [Inject] private IMediator Mediator { get; set; } = default!;

    [CascadingParameter] public Task<AuthenticationState> AuthenticationStateTask { get; set; } = default!;

    // variables

    [Parameter] public string TenantIdentifier { get; set; } = default!;
    [Parameter, EditorRequired] public EventCallback<TenantSettingMapping> OnTenantChanged { get; set; }

    /// <summary>
    /// True while GetTenants is running.
    /// </summary>
    private bool _isLoading;

    private ActiveTenant _activeTenant = default!;
    private UserContext _user = default!;
    private Tenant[] _tenants = default!;
    private TenantSettingMapping[] _tenantsMapping = default!;
    private string _userEmail = default!;

    protected override async Task OnInitializedAsync()
    {
        await GetTenants();
    }

    // functions

    private async Task GetTenants()
    {
        // A failed request leaves the tenant arrays and user context unset and only clears the
        // loading flag.
        _isLoading = true;

        var request = new GetUserTenantsRequest();
        var result = await Mediator.Send(request);
        if (result.IsSuccess)
        {
            // Tenants and mappings come from the same payload in the same order, and the tenant
            // key also serves as the argument for the logo URL.
            _tenants =
            [
                .. result.Payload.Select(x => new Tenant(
                    x.Key.ToString(),
                    x.Name,
                    GetLogo(x.Key),
                    x.TenantIdentifier)),
            ];

            _tenantsMapping =
            [
                .. result.Payload.Select(x => new TenantSettingMapping(
                    x.Key,
                    x.ShowSettlementsInsteadOfClaims,
                    x.TenantIdentifier,
                    x.Name,
                    x.EnableAutoScheduling,
                    x.DefaultCurrency
                    )),
            ];

            // With an empty list, neither the active tenant nor the user context is set.
            if (_tenants.Any())
            {
                await SetTenant();
                await SetUser();
            }
        }

        _isLoading = false;
    }

    private async Task UpdateActiveTenant(Tenant activeTenant)
    {
        // Setting TenantIdentifier first lets TriggerOnTenantChanged find the chosen tenant by its
        // identifier.
        TenantIdentifier = activeTenant.TenantIdentifier;
        await TriggerOnTenantChanged(false);
    }

    private async Task SetTenant()
    {
        // An empty, unset or unknown identifier picks the only tenant when exactly one exists;
        // with several, the active tenant is left blank for the user to choose.
        if (!_tenants.Any(x => x.TenantIdentifier == TenantIdentifier))
        {
            if (_tenants.Length == 1)
            {
                await TriggerOnTenantChanged(true);
            }
            else
            {
                // This blank tenant raises no OnTenantChanged callback.
                _activeTenant = new ActiveTenant(Guid.Empty, string.Empty, string.Empty, string.Empty);
            }
        }
        else
        {
            await TriggerOnTenantChanged();
        }
    }

    private async Task TriggerOnTenantChanged(bool takeFirstTenant = false)
    {
        // With takeFirstTenant the identifier is ignored; otherwise First relies on SetTenant or
        // UpdateActiveTenant having ensured a tenant with this identifier exists.
        _activeTenant = takeFirstTenant
            ? _tenants.First().ConvertToActiveTenant()
            : _tenants.First(x => x.TenantIdentifier == TenantIdentifier).ConvertToActiveTenant();

        // SingleOrDefault passes null to the callback when no mapping has the active key, and
        // throws if two mappings share it.
        await OnTenantChanged.InvokeAsync(_tenantsMapping.SingleOrDefault(x => x.Id == this._activeTenant.Key));
    }

    private async Task SetUser()
    {
        var user = await AuthenticationStateTask;
        var userId = user.User.GetUserKey();
        // A user with no identity name is shown with the localized Unknown text.
        var userName = user.User.Identity?.Name ?? MainLayout.Unknown;
        _userEmail = user.User.GetUserEmail();

        // AvatarUrl is used as a composite format string, with the user key as its only argument.
        _user = new UserContext(userId.ToString(), userName, string.Format(HeaderSettings.AvatarUrl, userId), _activeTenant.ConvertToProfileMenuTenant());
    }

    private LinkAction GetMyAccountLink()
    {
        return new LinkAction(MainLayout.MyAccount, HeaderSettings.MyAccountUrl);
    }

    private LinkAction GetSignOutLink()
    {
        return new LinkAction(MainLayout.SignOut, HeaderSettings.SignOutUrl);
    }

    private string GetLogo(Guid tenantKey)
    {
        // TenantLogoUrl is a format string, and the tenant key is its single argument.
        return string.Format(HeaderSettings.TenantLogoUrl, tenantKey);
    }
}
