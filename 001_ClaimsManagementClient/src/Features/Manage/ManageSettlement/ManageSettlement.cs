/*
 * Blazor page that shows one settlement for the tenant in the route. On initialization it checks
 * the settlements feature flag, redirects when the flag is off or no id is given, and reads the
 * signed-in user's key. It then loads the settlement through the mediator. GetSettlement owns the
 * _settlement and _isLoading state the page renders from, and on a failed load it clears the
 * settlement and returns the user to the settlements listing.
 */
using Microsoft.AspNetCore.Authorization;
using ClaimsManagement.Client.Features.Manage.ManageSettlement.SettlementInternalUser;
using ClaimsManagement.Client.Features.Manage.ManageSettlement.SettlementCollaboratorUser;
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Client.Infrastructure.FeatureFlags;
using ClaimsManagement.Client.Infrastructure.Toast;
using ClaimsManagement.Shared.Features.Manage.Shared;
using ClaimsManagement.Languages.Features.ManageClaim;
using ClaimsManagement.Shared.Features.Manage.ManageSettlement;
using ClaimsManagement.Shared.Features.Permissions;
using ClaimsManagement.Shared.Infrastructure.FeatureFlags;
using Microsoft.AspNetCore.Components.Authorization;
using ClaimsManagement.Shared.Extensions;

namespace ClaimsManagement.Client.Features.Manage.ManageSettlement;

using ManageClaim = ClaimsManagement.Languages.Features.ManageClaim.ManageClaim;

[Authorize]
[Route("/{TenantIdentifier}/settlement/{SettlementId:guid}")]
public partial class ManageSettlement
{
    [CascadingParameter]
    public Task<AuthenticationState> AuthenticationStateTask { get; set; }

    [CascadingParameter]
    private TenantSettingMapping ActiveTenant { get; set; }

    [Parameter]
    public string TenantIdentifier { get; set; }

    [Parameter]
    public Guid? SettlementId { get; set; }

    [Inject]
    private IFeatureFlagService FeatureFlagService { get; set; } = default!;

    [Inject]
    private EnableToastService ToastService { get; set; } = default!;

    [Inject]
    private IMediator Mediator { get; set; } = default!;

    [Inject]
    private NavigationManager NavManager { get; set; } = default!;

    /// <summary>
    /// Null until a load succeeds, and set back to null when a load fails.
    /// </summary>
    private MappedClaimOrSettlement? _settlement;

    private Guid _userId;
    /// <summary>
    /// Starts true so the page shows its loading state before the first fetch completes.
    /// </summary>
    private bool _isLoading = true;
    private bool _settlementsEnabled;

    protected override async Task OnInitializedAsync()
    {
        _settlementsEnabled = await FeatureFlagService.IsEnabled(FeatureFlagNames.EnableSettlements);
        if (!_settlementsEnabled)
        {
            // With the feature off, the user is sent to the tenant root and no user or settlement
            // data is read.
            NavManager.NavigateTo($"/{TenantIdentifier}", false);
            return;
        }

        if (SettlementId == null)
        {
            NavManager.NavigateTo($"/{ActiveTenant.TenantIdentifier}/settlements-listing", false);
            return;
        }

        var authenticationState = await AuthenticationStateTask;
        _userId = authenticationState.User.GetUserKey();

        await GetSettlement();

        // A settlement with DeletedOn set still loads and displays; the user is only told it is
        // deleted through an information toast.
        if (_settlement?.DeletedOn != null && ActiveTenant != null)
        {
            ToastService.RaiseInformation(ManageClaim.DeletedSettlementMessage);
        }
    }

    /// <summary>
    /// Shows the loading state only when nothing is loaded yet, so a repeat call keeps the current
    /// settlement on screen while it refetches.
    /// </summary>
    private async Task GetSettlement()
    {
        // must only load settlement on first load
        _isLoading = _settlement == null;

        // GetValueOrDefault would send Guid.Empty for a null id, but OnInitializedAsync returns
        // before this point in that case.
        var settlementResponse = await Mediator.Send(new GetSettlementRequest(SettlementId.GetValueOrDefault()));

        if (settlementResponse.IsSuccess && settlementResponse.Payload != null)
        {
            _settlement = settlementResponse.Payload;
        }
        else
        {
            // A failed response or an empty payload both end loading, drop any previously loaded
            // settlement and leave the page for the listing.
            _isLoading = false;
            _settlement = null;
            ToastService.RaiseError(ManageClaim.SettlementNotFoundMessage);
            NavManager.NavigateTo($"/{ActiveTenant.TenantIdentifier}/settlements-listing", false);
            return;
        }

        _isLoading = false;
    }
}
