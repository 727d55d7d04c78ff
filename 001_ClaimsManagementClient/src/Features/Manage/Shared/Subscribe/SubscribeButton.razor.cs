/*
 * Renders a subscribe toggle for a claim or settlement and keeps its label in step with the
 * subscription state and mouse hover. A click sends a subscribe or unsubscribe request through
 * MediatR. The outcome is written into the ClaimOrSettlement model, and a toast is raised with
 * claim or settlement wording chosen by IsSettlementsMode. Mouse events only flip two private
 * flags that change the displayed text.
 */
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Client.Infrastructure.Toast;
using ManageClaimRes = ClaimsManagement.Languages.Features.ManageClaim;
using ClaimsManagement.Shared.Features.Manage.Shared;
using ClaimsManagement.Shared.Features.Manage.Shared.Subscribe;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace ClaimsManagement.Client.Features.Manage.Shared.Subscribe;

[Authorize]
public partial class SubscribeButton : ComponentBase
{

	[CascadingParameter] private TenantSettingMapping ActiveTenant { get; set; } = null!;

	[Parameter, EditorRequired] public ClaimOrSettlementModel ClaimOrSettlement { get; set; } = null!;
	[Parameter, EditorRequired] public bool IsSettlementsMode { get; set; } = false!;
	
	/// <summary>
	/// Set from IsSubscribed on each parameter update and after mouse-out while subscribed. Cleared
	/// after a successful unsubscribe.
	/// </summary>
	private bool _showUnsubscribeHoverState;
	private bool _showUnsubscribeText;
	
	/// <summary>
	/// Subscribed and hovered shows the unsubscribe label. Subscribed without hover shows the
	/// subscribed label. Any unsubscribed state shows the subscribe label, regardless of hover.
	/// </summary>
	private string SubscribeButtonText => ClaimOrSettlement.IsSubscribed
		? _showUnsubscribeText ? ManageClaimRes.SubscribeButton.Unsubscribe : ManageClaimRes.SubscribeButton.Subscribed 
		: ManageClaimRes.SubscribeButton.Subscribe;

	/// <summary>
	/// Runs whenever the parent supplies parameters, so the hover flag is re-synced with the model
	/// each time.
	/// </summary>
	protected override void OnParametersSet()
	{
		_showUnsubscribeHoverState = ClaimOrSettlement.IsSubscribed;
	}
	
	private async Task ToggleSubscribeToClaim()
    {
        if (!ClaimOrSettlement.IsSubscribed)
        {
            var subscribeOperation = await Mediator.Send(new SubscribeToClaimOrSettlementRequest(ClaimOrSettlement.Id));
            if (subscribeOperation.IsSuccess)
            {
                // The model's flag is updated in place. If the user subscribes while the pointer
                // is still over the button, the button keeps showing the subscribed label until
                // the pointer leaves and re-enters. This happens because OnMouseOver skipped
                // setting _showUnsubscribeText while unsubscribed.
                ClaimOrSettlement.IsSubscribed = true;
                ToastService.RaiseSuccess(IsSettlementsMode ? ManageClaimRes.SubscribeButton.SubscribeToSettlementSuccessMessage : ManageClaimRes.SubscribeButton.SubscribeToClaimSuccessMessage);
            }
            else
            {
                ClaimOrSettlement.IsSubscribed = false;
                ToastService.RaiseError(IsSettlementsMode ? ManageClaimRes.SubscribeButton.UnableToSubscribeToSettlementMessage : ManageClaimRes.SubscribeButton.UnableToSubscribeToClaimMessage);
            }
        }
        else
        {
            var unsubscribeOperation = await Mediator.Send(new UnsubscribeFromClaimOrSettlementRequest(ClaimOrSettlement.Id));
            if (unsubscribeOperation.IsSuccess)
            {
                ClaimOrSettlement.IsSubscribed = false;
                _showUnsubscribeHoverState = false;
                ToastService.RaiseSuccess(IsSettlementsMode ? ManageClaimRes.SubscribeButton.UnsubscribeFromSettlementSuccessMessage : ManageClaimRes.SubscribeButton.UnsubscribeFromClaimSuccessMessage);
            }
            else
            {
                ClaimOrSettlement.IsSubscribed = true;
                ToastService.RaiseError(IsSettlementsMode ? ManageClaimRes.SubscribeButton.UnsubscribeFromSettlementSuccessMessage : ManageClaimRes.SubscribeButton.UnableToUnsubscribeFromClaimMessage);
            }
        }
    }

    private void OnMouseOver()
    {
        if (ClaimOrSettlement.IsSubscribed)
        {
            _showUnsubscribeText = true;
        }
    }

    private void OnMouseOut()
    {
        _showUnsubscribeText = false;
        if (ClaimOrSettlement.IsSubscribed)
        {
            _showUnsubscribeHoverState = true;
        }
    }
	
	[Inject] private IMediator Mediator { get; set; } = null!;
	[Inject] private EnableToastService ToastService { get; set; } = null!;
}
