/*
 * Search box for the home page that finds claims or settlements and opens the one chosen. The
 * settlements flag, read once on initialisation, and the tenant's permissions, read on each
 * parameter pass, select at most one of three text modes. That mode sets the placeholder and the
 * error toast text. Non-blank input is sent as a MediatR SearchRequest, the results become
 * dropdown items, and a selection navigates to a settlement or claim page for the active tenant.
 */
using ClaimsManagement.Client.Features.Permissions;
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Client.Infrastructure.FeatureFlags;
using ClaimsManagement.Client.Infrastructure.Toast;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Home.Shared.Search;
using ClaimsManagement.Shared.Features.Permissions;
using ClaimsManagement.Shared.Infrastructure.FeatureFlags;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using DropdownItem = Enable.Design.Forms.AutoFillSearch.DropdownItem;

namespace ClaimsManagement.Client.Features.Home.Shared.Search;

[Authorize]
public partial class Search
{
    [Inject]
    private IFeatureFlagService FeatureFlagService { get; set; }
    
    [Inject]
    private IPermissionsService PermissionsService { get; set; }
    
    [Inject]
    private NavigationManager NavManager { get; set; }

    [Inject]
    private IMediator Mediator { get; set; }
    
    [Inject]
    private EnableToastService ToastService { get; set; }
    
    [CascadingParameter]
    private TenantSettingMapping ActiveTenant { get; set; }

    [Parameter]
    public string TenantIdentifier { get; set; }

    private DropdownItem[] _claimsOrSettlements = [];
    /// <summary>
    /// Set when a search request fails and cleared before the next non-blank search.
    /// </summary>
    private bool _errorRetrievingClaims;
    
    private bool _showClaimsAndSettlementsSearchText;
    private bool _showClaimsSearchText;
    private bool _showSettlementsSearchText;
    private bool _settlementsEnabled;

    protected override async Task OnInitializedAsync()
    {
        _settlementsEnabled = await FeatureFlagService.IsEnabled(FeatureFlagNames.EnableSettlements);
    }

    protected override async Task OnParametersSetAsync()
    {
        // With no tenant the three text flags keep their earlier values, false at first, so the
        // placeholder falls back to the generic one.
        if (ActiveTenant != null)
        {
            UserPermissions permissions = await PermissionsService.GetPermissionsForTenant(ActiveTenant);

            // Flag off: only the claims mode is true, whatever the permissions. Flag on: both
            // permission kinds give the combined mode, claims only gives claims, settlements only
            // gives settlements, and neither leaves all three false. At most one mode is ever
            // true, so a failure raises at most one toast.
            _showClaimsAndSettlementsSearchText = _settlementsEnabled && permissions is
            {
                HasAnyClaimsPermissions: true,
                HasAnySettlementsPermissions: true
            };

            _showClaimsSearchText = !_settlementsEnabled || permissions is
            {
                HasAnyClaimsPermissions: true,
                HasAnySettlementsPermissions: false
            };

            _showSettlementsSearchText = _settlementsEnabled && permissions is
            {
                HasAnyClaimsPermissions: false,
                HasAnySettlementsPermissions: true
            };
        }
    }

    private async Task SearchForClaimsOrSettlements(string search)
    {
        // Blank or whitespace input clears the list without a request and leaves the error flag as
        // it was.
        if (string.IsNullOrWhiteSpace(search))
        {
            _claimsOrSettlements = [];
            return;
        }

        _errorRetrievingClaims = false;
        await GetFilteredClaimsOrSettlements(search);
    }

    private async Task GetFilteredClaimsOrSettlements(string search)
    {
        Result<SearchRequest.ClaimOrSettlement[]> searchResult = await Mediator.Send(new SearchRequest(search));

        if (searchResult.IsSuccess)
        {
            // Each result's key becomes the item Id as a string, and its settlement marker is
            // carried over for HandleClaimOrSettlementSelection.
            _claimsOrSettlements = searchResult.Payload
                .Select(r => new DropdownItem(r.Key.ToString(), r.Name, r.IsSettlement))
                .ToArray();
        }
        else
        {
            _errorRetrievingClaims = true;

            if (_showClaimsSearchText)
            {
                ToastService.RaiseError(Languages.Features.Home.HomePage.ClaimsRequestErroredMessage);
            }

            if (_showSettlementsSearchText)
            {
                ToastService.RaiseError(Languages.Features.Home.HomePage.SettlementsRequestErroredMessage);
            }

            if (_showClaimsAndSettlementsSearchText)
            {
                ToastService.RaiseError(Languages.Features.Home.HomePage.ClaimsAndSettlementsRequestErroredMessage);
            }
        }
    }

    private string DeterminePlaceholderText()
    {
        if (_showClaimsAndSettlementsSearchText)
        {
            return Languages.Features.Home.HomePage.SearchClaimOrSettlementPlaceholderText;
        }

        if (_showClaimsSearchText)
        {
            return Languages.Features.Home.HomePage.SearchClaimPlaceholderText;
        }

        if (_showSettlementsSearchText)
        {
            return Languages.Features.Home.HomePage.SearchSettlementPlaceholderText;
        }

        return Languages.Features.Home.HomePage.Search;
    }

    private void HandleClaimOrSettlementSelection(DropdownItem claimOrSettlement)
    {
        // The settlement marker is read only when the flag is on; with the flag off every
        // selection opens the claim route.
        if (_settlementsEnabled && claimOrSettlement.IsSettlement.Value)
        {
            // The path uses the cascaded tenant's identifier, not the TenantIdentifier parameter.
            NavManager.NavigateTo($"/{ActiveTenant.TenantIdentifier}/settlement/{claimOrSettlement.Id}");
            return;
        }

        NavManager.NavigateTo($"/{ActiveTenant.TenantIdentifier}/claim/{claimOrSettlement.Id}");
    }

    private void HandleSearchCleared()
    {
        _claimsOrSettlements = [];
    }
}
