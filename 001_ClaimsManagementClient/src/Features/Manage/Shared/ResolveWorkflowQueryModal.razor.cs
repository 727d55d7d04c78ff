/*
 * Code-behind for a modal that resolves a query raised on a claim or settlement. The user can
 * continue or stop its workflow with a comment, or enter adjusted agreement values with a comment.
 * Each input handler recomputes a flag that gates the matching action. A continue or stop
 * submission is sent through the mediator; on success the modal closes, a success toast is shown
 * and ClaimOrSettlementChanged lets the parent refresh. OnParametersSet reseeds the editable
 * values from the agreements, so unsaved numbers are reset whenever parameters are set again.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using ClaimsManagement.Languages.Features.ManageClaim;
using ClaimsManagement.Client.Infrastructure.FeatureFlags;
using ClaimsManagement.Client.Infrastructure.Toast;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Manage.Shared;
using ClaimsManagement.Shared.Features.Layout.TenantSelection;
using ClaimsManagement.Shared.Features.Manage.Shared.Workflow;
using Enable.Extensions.StringExtensions;

namespace ClaimsManagement.Client.Features.Manage.Shared;

using ManageClaim = ClaimsManagement.Languages.Features.ManageClaim.ManageClaim;

[Authorize]
public partial class ResolveWorkflowQueryModal
{
    [Inject]
    private IFeatureFlagService FeatureFlagService { get; set; } = null!;
    [Inject]
    private EnableToastService ToastService { get; set; } = null!;
    [Inject]
    private IMediator Mediator { get; set; } = null!;
    [Parameter, EditorRequired]
    public ClaimOrSettlementModel ClaimOrSettlement { get; set; } = null!;
    [Parameter, EditorRequired]
    public EventCallback ClaimOrSettlementChanged { get; set; }
    [Parameter, EditorRequired]
    public GetUserTenantsRequest.DefaultCurrency TenantCurrency { get; set; } = null!;
    [Parameter, EditorRequired]
    public bool ShowSettlementsInsteadOfClaims { get; set; }
    [Parameter, EditorRequired]
    public bool IsSettlementsMode { get; set; }

    /// <summary>
    /// Uses the record's own symbol first, then the tenant default currency, and "£" only when both
    /// are null.
    /// </summary>
    private string CurrencySymbol => ClaimOrSettlement?.CurrencySymbol ?? TenantCurrency?.Symbol ?? "£";
    private bool _isModalOpen;
    private bool _canStopWorkflow;
    private bool _canContinueWorkflow;
    private bool _canAdjustClaimOrSettlement;
    private string _stopWorkflowComment = string.Empty;
    private string _continueWorkflowComment = string.Empty;
    private string _adjustClaimOrSettlementComment = string.Empty;
    /// <summary>
    /// Index-aligned with ClaimOrSettlement.Agreements, and edited by position in
    /// UpdateCanAdjustClaimOrSettlementNumber.
    /// </summary>
    private List<decimal> _newAdjustmentValues = new();
    /// <summary>
    /// Parallel to _newAdjustmentValues; any true entry keeps adjusting disabled until that input
    /// holds a value again.
    /// </summary>
    private List<bool> _adjustmentValueIsBlank = new();
    protected override void OnParametersSet()
    {
        // For example, Value 100 with AdjustmentValue -10 seeds 90, and a null Value with
        // adjustment 5 seeds 5.
        _newAdjustmentValues = ClaimOrSettlement.Agreements.Select(a => (a.Value ?? 0) + a.AdjustmentValue).ToList();
        _adjustmentValueIsBlank = ClaimOrSettlement.Agreements.Select(_ => false).ToList();
    }
    
    private string GetLatestQueryComment()
    {
        // Expects at least one Query comment: with none, MaxBy yields null and reading CommentText
        // throws.
        return ClaimOrSettlement.Comments.Where(c => c.CommentType == CommentType.Query).MaxBy(c => c.CreatedAt)!.CommentText;
    }
    private async Task SubmitContinueWorkflowRequest()
    {
        // All three flags are cleared before the await so no action can be submitted twice while
        // the request runs. They are not restored afterwards, so after a failure the user must
        // edit an input again to re-enable a button.
        _canContinueWorkflow = false;
        _canStopWorkflow = false;
        _canAdjustClaimOrSettlement = false;

        var result = await Mediator.Send(new ContinueWorkflowRequest(ClaimOrSettlement.Id, _continueWorkflowComment));

        if (result.IsSuccess)
        {
            _isModalOpen = false;
            ToastService.RaiseSuccess(ManageClaim.ClaimOrSettlementWorkflowContinued);
            // Invoked after the modal is marked closed, so the parent reloads the updated record.
            await ClaimOrSettlementChanged.InvokeAsync();
        }
        else
        {
            // On failure the modal stays open; the wording depends on IsSettlementsMode.
            ToastService.RaiseError(IsSettlementsMode ? ManageClaim.UnableToSaveSettlementMessage : ManageClaim.UnableToSaveClaimMessage);
        }
    }

    /// <summary>
    /// Follows the same flow as continuing, but sends StopWorkflowRequest with the stop comment.
    /// </summary>
    private async Task SubmitStopWorkflowRequest()
    {
        _canContinueWorkflow = false;
        _canStopWorkflow = false;
        _canAdjustClaimOrSettlement = false;
        
        var result = await Mediator.Send(new StopWorkflowRequest(ClaimOrSettlement.Id, _stopWorkflowComment));

        if (result.IsSuccess)
        {
            _isModalOpen = false;
            ToastService.RaiseSuccess(ManageClaim.ClaimOrSettlementWorkflowStopped);
            await ClaimOrSettlementChanged.InvokeAsync();
        }
        else
        {
            ToastService.RaiseError(IsSettlementsMode ? ManageClaim.UnableToSaveSettlementMessage : ManageClaim.UnableToSaveClaimMessage);
        }
    }

    private void UpdateCanStopWorkflow(ChangeEventArgs e)
    {
        // Only a comment with non-whitespace text enables stopping.
        _canStopWorkflow = string.IsNullOrWhiteSpace(e.Value?.ToString()) == false;
    }

    private void UpdateCanContinueWorkflow(ChangeEventArgs e)
    {
        _canContinueWorkflow = string.IsNullOrWhiteSpace(e.Value?.ToString()) == false;
    }

    private void UpdateCanAdjustClaimOrSettlementText(ChangeEventArgs e)
    {
        // 1. Check Comment is present
        if (!string.IsNullOrWhiteSpace(e.Value?.ToString()))
        {
            // Example: Value 100, agreements seeded at 60 and 40 with no adjustments, and one
            // changed to 50. The total is 90, the maximum is 100 and the remaining balance is -10,
            // so a non-blank comment enables adjusting. Leaving the values unchanged gives 0 and
            // keeps the button disabled.
            var adjustedTotalValue = _newAdjustmentValues.Sum();
            var maxAdjustedTotalValue = ClaimOrSettlement.Value + ClaimOrSettlement.Agreements.Select(a => a.AdjustmentValue).Sum();
            var remainingBalance = adjustedTotalValue - maxAdjustedTotalValue;

            // 2. If adjusted total: total value - adjusted total = 0 then Button is NOT enabled.
            _canAdjustClaimOrSettlement = remainingBalance != 0 && !_adjustmentValueIsBlank.Any(a => a);
        }
        else
        {
            _canAdjustClaimOrSettlement = false;
        }
    }

    /// <summary>
    /// index is the agreement's position in both parallel lists.
    /// </summary>
    private void UpdateCanAdjustClaimOrSettlementNumber(ChangeEventArgs e, int index)
    {
        // 1. Check Adjustment Value is NOT blank.
        if (string.IsNullOrWhiteSpace(e.Value?.ToString()))
        {
            _adjustmentValueIsBlank[index] = true;
            _canAdjustClaimOrSettlement = false;
            return;
        }

        // A non-blank value that fails culture-dependent parsing leaves the stored value, the
        // blank flag and the button state unchanged.
        if (!decimal.TryParse(e.Value?.ToString(), out var newAdjustmentValue))
        {
            return;
        }

        _adjustmentValueIsBlank[index] = false;
        _newAdjustmentValues[index] = newAdjustmentValue;
            
        // 2. Check Comment is present
        if (!string.IsNullOrWhiteSpace(_adjustClaimOrSettlementComment))
        {
            // Repeats the balance check from the comment handler, but reads the stored comment
            // field instead of event data.
            var adjustedTotalValue = _newAdjustmentValues.Sum();
            var maxAdjustedTotalValue = ClaimOrSettlement.Value + ClaimOrSettlement.Agreements.Select(a => a.AdjustmentValue).Sum();
            var remainingBalance = adjustedTotalValue - maxAdjustedTotalValue;

            // 3. If adjusted total: total value - adjusted total = 0 then Button is NOT enabled.
            _canAdjustClaimOrSettlement = remainingBalance != 0 && !_adjustmentValueIsBlank.Any(a => a);
        }
        else
        {
            _canAdjustClaimOrSettlement = false;
        }
    }

    public void OpenModal()
    {
        // Only opens the modal; in this code it is closed only after a successful continue or
        // stop.
        _isModalOpen = true;
    }

    private string GetExternalId(int number)
    {
        return number.ToString().PadWithZeros(8, "D");
    }
}
