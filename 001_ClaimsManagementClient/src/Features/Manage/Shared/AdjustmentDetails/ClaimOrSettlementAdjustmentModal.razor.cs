/*
 * Renders a modal for changing the adjustment on one agreement of a claim or settlement, and
 * IsSettlementsMode switches every label and message between the two wordings. The read-only
 * section shows the agreement's calculated value, its current adjustment and their sum. Below it,
 * two linked number inputs let the user type either the adjustment or the resulting value; each
 * keystroke recalculates the other field and enables saving. Saving sends one
 * AdjustClaimOrSettlementRequest through the mediator, shows a toast, reports the new adjustment
 * to the parent and then raises PanelClosed. A feature flag read once during initialisation
 * decides whether a granularity toggle is drawn.
 */
using System.Globalization;
using System.Linq.Expressions;
using ClaimsManagement.Client.Infrastructure.FeatureFlags;
using ClaimsManagement.Client.Infrastructure.Toast;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Manage.Shared;
using ClaimsManagement.Shared.Features.Manage.Shared.Workflow;
using ClaimsManagement.Shared.Infrastructure.FeatureFlags;
using Enable.Design.Modal;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using LanguageManageClaim = ClaimsManagement.Languages.Features.ManageClaim.ManageClaim;
using LanguageGeneral = ClaimsManagement.Languages.General.General;

namespace ClaimsManagement.Client.Features.Manage.Shared.AdjustmentDetails;

[Authorize]
public class ClaimOrSettlementAdjustmentModal : ComponentBase
{
    [Parameter, EditorRequired]
    public Agreement Agreement { get; set; } = default!;

    [Parameter, EditorRequired]
    public bool OpenModal { get; set; }

    [Parameter, EditorRequired]
    public bool IsSettlementsMode { get; set; }

    /// <summary>
    /// Id of the claim or settlement the adjustment is posted to; the handler builds the request
    /// route from it.
    /// </summary>
    [Parameter, EditorRequired]
    public Guid ClaimOrSettlementId { get; set; }

    /// <summary>
    /// Invoked with the agreement id by the cancel button and as the last step of a successful
    /// save.
    /// </summary>
    [Parameter, EditorRequired]
    public EventCallback<string> PanelClosed { get; set; }

    /// <summary>
    /// Raised only after a successful save, carrying the agreement id and the same adjustment
    /// amount that was sent.
    /// </summary>
    [Parameter, EditorRequired]
    public EventCallback<(string AgreementId, decimal NewAdjustedValue)> AdjustmentDetailsUpdated { get; set; }

    [Parameter, EditorRequired]
    public bool ShowSettlementsInsteadOfClaims { get; set; }

    [Inject]
    private IFeatureFlagService FeatureFlagService { get; set; } = default!;

    [Inject]
    private EnableToastService ToastService { get; set; } = default!;

    [Inject]
    private IMediator Mediator { get; set; } = default!;

    /// <summary>
    /// Set from the ClaimGranularity flag in OnInitializedAsync and false until that completes.
    /// </summary>
    private bool _claimGranularityEnabled;
    private bool _isSaving;
    /// <summary>
    /// Gates the Save button: it becomes true only after an input parses a number, and it becomes
    /// false again when an input is cleared.
    /// </summary>
    private bool _canSave;
    /// <summary>
    /// While one input's oninput handler runs, these mark the other, recalculated input readonly;
    /// the empty and parsed branches clear them again.
    /// </summary>
    private bool _readonlyNewClaimOrSettlementValue;
    private bool _readonlyAdjustmentValue;

    /// <summary>
    /// The adjustment amount, typed or derived, that is sent on save; it is added to the calculated
    /// value, so a value of 100 with -10 gives 90.
    /// </summary>
    public decimal NewAdjustmentValue;
    /// <summary>
    /// Starts at the decimal default of 0 and is only seeded from Agreement.Value when the
    /// adjustment input is cleared.
    /// </summary>
    public decimal NewClaimOrSettlementValue;

    /// <summary>
    /// The save button's label and aria-label show the saving text while a request is pending.
    /// </summary>
    private string SaveMessage => _isSaving ? LanguageGeneral.Saving : LanguageGeneral.Save;

    /// <summary>
    /// Raw HTML for the granularity toggle switch, inserted as a markup string rather than as a
    /// component.
    /// </summary>
    private const string GranularAdjustToggleMarkup =
        "<eds-toggle-switch name=\"eds-checkbox-granularadjust\"><div class=\"eds-toggle-switch__input-container\"><label tabindex=\"1\"><input class=\"eds-toggle-switch__checkbox\" type=\"checkbox\" role=\"switch\" tabindex=\"0\" id=\"eds-checkbox-granularadjust\" aria-checked=\"false\" aria-disabled=\"false\">\n                                            <div class=\"eds-toggle-switch__clider\" tabindex=\"-1\"></div>\n                                            <span id=\"eds-toggle-switch__description\" class=\"eds-toggle-switch__description-text\" tabindex=\"-1\" aria-hidden=\"true\" style=\"display:none\"></span></label></div></eds-toggle-switch>";

    /// <summary>
    /// Wraps the whole form in SaveDialog. The sequence numbers passed to every builder call must
    /// stay fixed literals per call site so Blazor's diffing can match frames between renders;
    /// reusing or shifting them while editing can mis-diff the output.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SaveDialog>(0);
        builder.AddComponentParameter(1, "ClickOutSideClosesPanel", false);
        builder.AddComponentParameter(2, "Enabled", OpenModal);
        // Lets SaveDialog report its open state; the callback only updates the local OpenModal and
        // does not raise PanelClosed.
        builder.AddComponentParameter(3, "EnabledChanged",
            EventCallback.Factory.Create<bool>(this, value => { OpenModal = value; }));
        // The dialog body is BuildDialogContent passed as a RenderFragment, so it reads the
        // component's current fields on every render.
        builder.AddAttribute(4, "ChildContent", (RenderFragment)BuildDialogContent);
        builder.CloseComponent();
    }

    private void BuildDialogContent(RenderTreeBuilder content)
    {
        content.OpenElement(5, "div");
        content.AddAttribute(6, "class", "3xl:min-w-[80rem] 1_5xl:min-w-[60rem] min-w-[48rem]");

        content.OpenElement(7, "div");
        content.AddAttribute(8, "class", "p-8");

        content.OpenElement(9, "h2");
        // The agreement name fills the placeholder in the localised header template.
        content.AddContent(10, string.Format(LanguageManageClaim.AgreementAdjustmentHeader, Agreement.Name));
        content.CloseElement();

        content.OpenElement(12, "span");
        content.AddAttribute(13, "class", "eds-input eds-read-only p-0 mt-2");
        content.AddContent(14, LanguageManageClaim.AgreementAdjustmentDescription);
        content.CloseElement();

        content.OpenElement(16, "div");
        content.AddAttribute(17, "id", "read-only-values");
        content.AddAttribute(18, "class", "bg-white rounded-t min-h-[10rem]");

        content.OpenElement(19, "div");
        content.AddAttribute(20, "class", "eds-grid-form eds-grid--size-65");
        content.OpenElement(21, "div");

        content.OpenElement(22, "div");
        content.AddAttribute(23, "class", "eds-form-group");
        content.OpenElement(24, "label");
        content.AddAttribute(25, "class", "block eds-input__label");
        content.AddContent(26, IsSettlementsMode
            ? LanguageManageClaim.OriginalCalculatedSettlementValue
            : LanguageManageClaim.OriginalCalculatedClaimValue);
        content.CloseElement();
        content.OpenElement(28, "span");
        content.AddAttribute(29, "id", "claim-value");
        content.AddAttribute(30, "class", "eds-input eds-read-only p-0 mt-2");
        // Agreement.Value is nullable; with no value, the Uncategorized text shows instead of a
        // number.
        content.AddContent(31, Agreement.Value?.ToString() ?? LanguageGeneral.Uncategorized);
        content.CloseElement();
        content.CloseElement();

        content.OpenElement(33, "div");
        content.AddAttribute(34, "class", "eds-form-group");
        content.OpenElement(35, "label");
        content.AddAttribute(36, "class", "block eds-input__label");
        content.AddContent(37, LanguageManageClaim.AgreementAdjustValue);
        content.CloseElement();
        content.OpenElement(39, "span");
        content.AddAttribute(40, "id", "adjustment-value");
        content.AddAttribute(41, "class", "eds-input eds-read-only p-0 mt-2");
        content.AddContent(42, Agreement.AdjustmentValue.ToString());
        content.CloseElement();
        content.CloseElement();

        content.OpenElement(44, "div");
        content.AddAttribute(45, "class", "eds-form-group");
        content.OpenElement(46, "label");
        content.AddAttribute(47, "class", "block eds-input__label");
        content.AddContent(48, IsSettlementsMode
            ? LanguageManageClaim.AgreementAdjustSettlementValue
            : LanguageManageClaim.AgreementAdjustClaimValue);
        content.CloseElement();
        content.OpenElement(50, "span");
        content.AddAttribute(51, "id", "update-claim-value");
        content.AddAttribute(52, "class", "eds-input eds-read-only p-0 mt-2");
        // Subtracting the adjustment times minus one adds it, so a value of 100 and an adjustment
        // of 5 show 105; a null operand makes the whole expression null and falls back to
        // Uncategorized.
        content.AddContent(53, (Agreement.Value - Agreement.AdjustmentValue * decimal.MinusOne)?.ToString()
            ?? LanguageGeneral.Uncategorized);
        content.CloseElement();
        content.CloseElement();

        content.CloseElement();
        content.CloseElement();

        content.OpenElement(55, "div");
        content.AddAttribute(56, "id", "edit-values");
        content.AddAttribute(57, "class", "eds-grid-form eds-grid--size-65");
        content.OpenElement(58, "div");

        // The toggle row is drawn only when the ClaimGranularity flag was on at initialisation.
        if (_claimGranularityEnabled)
        {
            content.OpenElement(59, "div");
            content.AddAttribute(60, "id", "claim-granularity-toggle");
            content.AddAttribute(61, "class", "eds-form-group");
            content.OpenElement(62, "label");
            content.AddAttribute(63, "class", "block eds-input__label");
            content.AddContent(64, LanguageManageClaim.AdjustmentPerGranularLevel);
            content.CloseElement();
            content.AddMarkupContent(66, GranularAdjustToggleMarkup);
            content.CloseElement();
        }

        // InputNumber throws if no ValueExpression is given; this lambda identifies
        // NewAdjustmentValue as the bound field.
        Expression<Func<decimal>> adjustmentValueExpression = () => NewAdjustmentValue;
        content.OpenElement(67, "div");
        content.AddAttribute(68, "class", "eds-form-group");
        content.OpenElement(69, "label");
        content.AddAttribute(70, "class", "block eds-input__label");
        content.AddContent(71, LanguageManageClaim.AgreementAdjustValueBy);
        content.CloseElement();
        content.OpenComponent<InputNumber<decimal>>(73);
        content.AddComponentParameter(74, "id", "new-adjustment-value");
        content.AddComponentParameter(75, "class", "eds-input fs-exclude");
        // The oninput handler recalculates the paired new-value field as the user types, while
        // ValueChanged writes NewAdjustmentValue through the component's own binding.
        content.AddComponentParameter(76, "oninput",
            EventCallback.Factory.Create<ChangeEventArgs>(this, args => UpdateClaimOrSettlementValue(args)));
        content.AddComponentParameter(77, "step", "0.01");
        content.AddComponentParameter(78, "readonly", _readonlyAdjustmentValue);
        content.AddComponentParameter(79, "Value", NewAdjustmentValue);
        content.AddComponentParameter(80, "ValueChanged",
            EventCallback.Factory.Create<decimal>(this, value => { NewAdjustmentValue = value; }));
        content.AddComponentParameter(81, "ValueExpression", adjustmentValueExpression);
        content.CloseComponent();
        content.CloseElement();

        // Same binding pattern for the resulting value; its oninput drives UpdateAdjustmentValue,
        // the reverse calculation.
        Expression<Func<decimal>> claimOrSettlementValueExpression = () => NewClaimOrSettlementValue;
        content.OpenElement(83, "div");
        content.AddAttribute(84, "class", "eds-form-group");
        content.OpenElement(85, "label");
        content.AddAttribute(86, "class", "block eds-input__label");
        content.AddContent(87, IsSettlementsMode
            ? LanguageManageClaim.AgreementAdjustNewSettlementValue
            : LanguageManageClaim.AgreementAdjustNewClaimValue);
        content.CloseElement();
        content.OpenComponent<InputNumber<decimal>>(89);
        content.AddComponentParameter(90, "id", "new-claim-value");
        content.AddComponentParameter(91, "class", "eds-input fs-exclude");
        content.AddComponentParameter(92, "oninput",
            EventCallback.Factory.Create<ChangeEventArgs>(this, args => UpdateAdjustmentValue(args)));
        content.AddComponentParameter(93, "step", "0.01");
        content.AddComponentParameter(94, "readonly", _readonlyNewClaimOrSettlementValue);
        content.AddComponentParameter(95, "Value", NewClaimOrSettlementValue);
        content.AddComponentParameter(96, "ValueChanged",
            EventCallback.Factory.Create<decimal>(this, value => { NewClaimOrSettlementValue = value; }));
        content.AddComponentParameter(97, "ValueExpression", claimOrSettlementValueExpression);
        content.CloseComponent();
        content.CloseElement();

        content.CloseElement();
        content.CloseElement();
        content.CloseElement();
        content.CloseElement();

        content.OpenElement(99, "div");
        content.AddAttribute(100, "class", "bg-steel-10 px-6 py-3 rounded-b border-t border-steel-20");

        content.OpenElement(101, "button");
        content.AddAttribute(102, "class", "eds-button eds-button--prominent pl-8");
        // Disabled until a typed value has parsed; clearing either input disables it again.
        content.AddAttribute(103, "Disabled", !_canSave);
        content.AddAttribute(104, "onclick",
            EventCallback.Factory.Create<MouseEventArgs>(this, SaveClaimOrSettlementAdjustmentDetails));
        content.AddAttribute(105, "type", "button");
        content.AddAttribute(106, "id", "save-adjustment-details-button");
        content.AddAttribute(107, "aria-label", SaveMessage);
        content.AddContent(108, SaveMessage);
        content.CloseElement();

        content.OpenElement(110, "button");
        content.AddAttribute(111, "class", "eds-button ml-2");
        content.AddAttribute(112, "onclick",
            EventCallback.Factory.Create<MouseEventArgs>(this, CloseModalPanel));
        content.AddAttribute(113, "id", "cancel-adjustment-button");
        content.AddAttribute(114, "type", "button");
        content.AddAttribute(115, "aria-label", LanguageGeneral.Cancel);
        content.AddContent(116, LanguageGeneral.Cancel);
        content.CloseElement();

        content.CloseElement();
        content.CloseElement();
    }

    /// <summary>
    /// Because the flag is awaited, Blazor renders once without the toggle and renders again when
    /// this completes.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        var claimGranularityEnabledTask = FeatureFlagService.IsEnabled(FeatureFlagNames.ClaimGranularity);

        await Task.WhenAll(
            claimGranularityEnabledTask);

        _claimGranularityEnabled = claimGranularityEnabledTask.Result;
    }

    private async Task CloseModalPanel()
    {
        await PanelClosed.InvokeAsync(Agreement.Id);
    }

    /// <summary>
    /// On success it shows a toast, passes the new adjustment to AdjustmentDetailsUpdated and then
    /// calls PanelClosed, in that order. On failure it shows an error toast and leaves the modal
    /// open with the entered values for another attempt.
    /// </summary>
    private async Task SaveClaimOrSettlementAdjustmentDetails()
    {
        // The request carries adjustments keyed by agreement id; this modal always sends exactly
        // one entry.
        var adjustmentValue = new Dictionary<string, decimal>
        {
            { Agreement.Id, NewAdjustmentValue }
        };

        // The handler awaits the request, so Blazor re-renders while it is pending and the button
        // reads as saving.
        _isSaving = true;
        // The description text embeds the amount formatted with the current culture, while input
        // parsing uses the invariant culture.
        var result = await Mediator.Send(new AdjustClaimOrSettlementRequest(ClaimOrSettlementId, adjustmentValue,
            IsSettlementsMode ? $"Adjust settlement value by: {NewAdjustmentValue}" : $"Adjust claim value by: {NewAdjustmentValue}"));

        // The handler maps non-success statuses and exceptions to an error Result, so both cases
        // take the else branch.
        if (result.IsSuccess)
        {
            OpenModal = false;
            _isSaving = false;
            var successMessage = IsSettlementsMode
                ? LanguageManageClaim.SettlementAdjusted
                : LanguageManageClaim.ClaimAdjusted;

            ToastService.RaiseSuccess(successMessage);

            await AdjustmentDetailsUpdated.InvokeAsync((Agreement.Id, NewAdjustmentValue));
            await CloseModalPanel();
        }
        else
        {
            var errorMessage = IsSettlementsMode
                ? LanguageManageClaim.UnableToSaveSettlementMessage
                : LanguageManageClaim.UnableToSaveClaimMessage;
            ToastService.RaiseError(errorMessage);
            _isSaving = false;
        }
    }

    /// <summary>
    /// The oninput handler of the adjustment field parses the typed amount and derives the new
    /// claim or settlement value from it.
    /// </summary>
    private void UpdateClaimOrSettlementValue(ChangeEventArgs e)
    {
        _readonlyNewClaimOrSettlementValue = true;

        // A cleared field resets to the unadjusted state, so a value of 100 gives an adjustment of
        // 0 and a new value of 100, and Save is disabled.
        if (string.IsNullOrWhiteSpace(e.Value?.ToString()))
        {
            _readonlyNewClaimOrSettlementValue = false;
            NewAdjustmentValue = 0M;
            NewClaimOrSettlementValue = Agreement.Value ?? 0M;
            _canSave = false;
            return;
        }

        // Parsing uses the invariant culture with NumberStyles.Number, so a dot is the decimal
        // point and commas are group separators: "1,234.5" parses as 1234.5. Text that fails to
        // parse returns without changing either value.
        if (!decimal.TryParse(e.Value!.ToString(), NumberStyles.Number, CultureInfo.InvariantCulture, out var adjustmentValue))
        {
            return;
        }

        // Subtracting the adjustment times minus one adds it: a value of 100 and a typed -10 give
        // 90; a null Value counts as 0.
        NewClaimOrSettlementValue = (Agreement.Value ?? 0M) - adjustmentValue * decimal.MinusOne;

        _canSave = true;
        _readonlyNewClaimOrSettlementValue = false;
    }

    /// <summary>
    /// The oninput handler of the new-value field is the inverse of UpdateClaimOrSettlementValue
    /// and derives the adjustment from the typed target value.
    /// </summary>
    private void UpdateAdjustmentValue(ChangeEventArgs e)
    {
        _readonlyAdjustmentValue = true;

        // Clearing resets only the adjustment to 0 and leaves NewClaimOrSettlementValue as it was;
        // Save is disabled.
        if (string.IsNullOrWhiteSpace(e.Value?.ToString()))
        {
            _readonlyAdjustmentValue = false;
            NewAdjustmentValue = 0M;
            _canSave = false;
            return;
        }

        if (!decimal.TryParse(e.Value!.ToString(), NumberStyles.Number, CultureInfo.InvariantCulture, out var claimOrSettlementNewValue))
        {
            return;
        }

        // Minus one times (Value minus the new value) equals the new value minus Value: a value of
        // 100 and a typed 90 give an adjustment of -10, which UpdateClaimOrSettlementValue would
        // turn back into 90.
        NewAdjustmentValue = decimal.MinusOne * ((Agreement.Value ?? 0M) - claimOrSettlementNewValue);

        _canSave = true;
        _readonlyAdjustmentValue = false;
    }
}
