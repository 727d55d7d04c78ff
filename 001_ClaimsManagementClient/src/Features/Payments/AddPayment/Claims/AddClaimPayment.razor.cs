/*
 * Blazor page, written directly as render-tree code, where a user records a claim payment: an
 * amount, a reference, one trading partner and a received date, validated through
 * FluentValidation. When parameters are set, it redirects home if the claims-payments feature flag
 * is off or the tenant lacks claims write permission, then sets breadcrumbs and defaults the
 * received date to today. Form inputs write straight into the shared _payment object and the
 * partner picker feeds _selectedTradingPartner. A valid submit sends an AddClaimPaymentRequest
 * through MediatR, then either toasts and returns to the payments listing or toasts the error
 * payload.
 */
using System.Globalization;
using System.Linq.Expressions;

using Blazored.FluentValidation;

using ClaimsManagement.Client.Features.Permissions;
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Client.Features.Shared.PartnerPicker;
using ClaimsManagement.Client.Infrastructure.FeatureFlags;
using ClaimsManagement.Client.Infrastructure.Toast;
using ClaimsManagement.Client.State;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Payments.AddPayment.Claims;
using ClaimsManagement.Shared.Features.Payments.Shared;
using ClaimsManagement.Shared.Infrastructure.FeatureFlags;

using MediatR;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ClaimsManagement.Client.Features.Payments.AddPayment.Claims;

[Authorize]
[Route("/{TenantIdentifier}/add-claim-payment")]
public class AddClaimPaymentPage : ComponentBase
{
    [CascadingParameter] private TenantSettingMapping ActiveTenant { get; set; }
    [Parameter] public string TenantIdentifier { get; set; }
    [Inject]       private IMediator                  Mediator            { get; set; }
    [Inject]       private IPermissionsService         PermissionsService  { get; set; }
    [Inject]       private EnableToastService          ToastService        { get; set; }
    [Inject]       private IFeatureFlagService         FeatureFlagService  { get; set; }
    [Inject]       private NavigationManager           NavManager          { get; set; }
    [Inject]       private BreadcrumbsState            BreadcrumbsState    { get; set; }

    /// <summary>
    /// Single model bound by the EditForm and every input; the field is never reassigned, so the
    /// EditForm keeps the same EditContext across renders.
    /// </summary>
    private readonly Payment _payment = new();
    private bool             _paymentsEnabled;
    /// <summary>
    /// Set by the partner picker and reset to null when it is cleared; null disables the save
    /// button, and AddPayment copies this value onto the payment.
    /// </summary>
    private Guid? _selectedTradingPartner = null;
    private bool             _isSaving = false;

    /// <summary>
    /// Save stays disabled while a request is in flight, which blocks double submission, and until
    /// a partner has been chosen.
    /// </summary>
    private bool SaveButtonDisabled => _isSaving || _selectedTradingPartner == null;

    private string SaveMessage => _isSaving
        ? Languages.General.General.Saving
        : Languages.General.General.Save;

    /// <summary>
    /// Sequence numbers are fixed per source position so Blazor's diffing can match frames between
    /// renders; they must stay literal constants, unique within this method.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "grow p-8 flex flex-col h-[calc(100%-4rem)]");

        builder.OpenElement(2, "h1");
        builder.AddContent(3, Languages.Features.Payments.Payments.AddPaymentHeader);
        builder.CloseElement();
        builder.AddMarkupContent(4, "\n");

        builder.OpenComponent<EditForm>(5);
        builder.AddComponentParameter(6, "id", "addClaimForm");
        builder.AddComponentParameter(7, "class", "eds-stack eds-spacing--4");
        builder.AddComponentParameter(8, nameof(EditForm.Model), _payment);
        // OnValidSubmit fires only after validation passes, so AddPayment never receives a model
        // that failed the validators.
        builder.AddComponentParameter(9, nameof(EditForm.OnValidSubmit), EventCallback.Factory.Create<EditContext>(this, new Func<Task>(AddPayment)));
        // The form body comes from BuildFormContent; the EditContext argument is ignored and the
        // method group converts to a RenderFragment.
        builder.AddComponentParameter(10, nameof(EditForm.ChildContent), (RenderFragment<EditContext>)(context => BuildFormContent));
        builder.CloseComponent();

        builder.CloseElement();
        builder.AddMarkupContent(11, "\n");

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "eds-control-region py-4 px-8");

        builder.OpenElement(14, "button");
        builder.AddAttribute(15, "class", "eds-button eds-button--prominent");
        // This button sits outside the EditForm, so the HTML form attribute ties it to the form id
        // and lets it submit addClaimForm.
        builder.AddAttribute(16, "form", "addClaimForm");
        builder.AddAttribute(17, "Disabled", SaveButtonDisabled);
        builder.AddAttribute(18, "type", "submit");
        builder.AddAttribute(19, "aria-label", SaveMessage);
        builder.AddContent(20, SaveMessage);
        builder.CloseElement();
        builder.AddMarkupContent(21, "\n");

        builder.OpenElement(22, "button");
        builder.AddAttribute(23, "class", "eds-button");
        // Cancel returns to the listing without sending anything.
        builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(NavigateToListing)));
        builder.AddAttribute(25, "type", "submit");
        builder.AddAttribute(26, "aria-label", Languages.General.General.Cancel);
        builder.AddContent(27, Languages.General.General.Cancel);
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Builds the fields inside the EditForm; sequence numbers restart at 0 because this fragment
    /// has its own frame sequence. The FluentValidationValidator picks up the EditContext cascaded
    /// by the EditForm, and the ValidationMessage components show its errors per field.
    /// </summary>
    private void BuildFormContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentValidationValidator>(0);
        builder.CloseComponent();
        builder.AddMarkupContent(1, "\n");

        builder.OpenElement(2, "fieldset");
        builder.AddAttribute(3, "class", "eds-fieldset pl-0");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "eds-grid-form eds-grid--size-65");
        builder.OpenElement(6, "div");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "eds-form-group");
        builder.OpenElement(9, "label");
        builder.AddAttribute(10, "class", "block eds-input__label");
        builder.AddAttribute(11, "for", "payment-value");
        builder.AddContent(12, Languages.General.General.Value);
        builder.CloseElement();
        builder.AddMarkupContent(13, "\n");
        builder.OpenComponent<InputNumber<decimal>>(14);
        builder.AddComponentParameter(15, "class", "eds-input");
        builder.AddComponentParameter(16, "id", "payment-value");
        builder.AddComponentParameter(17, nameof(InputNumber<decimal>.Value), _payment.Value);
        builder.AddComponentParameter(18, nameof(InputNumber<decimal>.ValueChanged), EventCallback.Factory.Create<decimal>(this, new Action<decimal>(value => _payment.Value = value)));
        // Value, ValueChanged and ValueExpression together replace what @bind-Value would
        // generate; the expression identifies the field for validation messages and field state.
        builder.AddComponentParameter(19, nameof(InputNumber<decimal>.ValueExpression), (Expression<Func<decimal>>)(() => _payment.Value));
        builder.CloseComponent();
        builder.AddMarkupContent(20, "\n");
        builder.OpenComponent<ValidationMessage<decimal>>(21);
        builder.AddComponentParameter(22, "class", "pt-2");
        builder.AddComponentParameter(23, nameof(ValidationMessage<decimal>.For), (Expression<Func<decimal>>)(() => _payment.Value));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(24, "\n");

        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "eds-form-group");
        builder.OpenElement(27, "label");
        builder.AddAttribute(28, "class", "block eds-input__label");
        builder.AddAttribute(29, "for", "name");
        builder.AddContent(30, Languages.Features.Payments.Payments.PaymentReference);
        builder.CloseElement();
        builder.AddMarkupContent(31, "\n");
        builder.OpenComponent<InputText>(32);
        builder.AddComponentParameter(33, "class", "eds-input fs-exclude");
        builder.AddComponentParameter(34, "id", "payment-reference");
        builder.AddComponentParameter(35, nameof(InputText.DisplayName), Languages.Features.Payments.Payments.PaymentReference);
        builder.AddComponentParameter(36, nameof(InputText.Value), _payment.PaymentReference);
        builder.AddComponentParameter(37, nameof(InputText.ValueChanged), EventCallback.Factory.Create<string>(this, new Action<string>(value => _payment.PaymentReference = value)));
        builder.AddComponentParameter(38, nameof(InputText.ValueExpression), (Expression<Func<string>>)(() => _payment.PaymentReference));
        builder.CloseComponent();
        builder.AddMarkupContent(39, "\n");
        builder.OpenComponent<ValidationMessage<string>>(40);
        builder.AddComponentParameter(41, "class", "pt-2");
        builder.AddComponentParameter(42, nameof(ValidationMessage<string>.For), (Expression<Func<string>>)(() => _payment.PaymentReference));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(43, "\n");

        builder.OpenElement(44, "div");
        builder.AddAttribute(45, "class", "eds-form-group fs-exclude");
        builder.OpenElement(46, "label");
        builder.AddAttribute(47, "class", "block eds-input__label");
        builder.AddAttribute(48, "for", "partner-name");
        builder.AddContent(49, Languages.General.General.Partner);
        builder.CloseElement();
        builder.AddMarkupContent(50, "\n");
        builder.OpenComponent<PartnerPicker>(51);
        // Single-select mode: the picker reports one Guid through OnSingleTradingPartnersSelected
        // and signals removal through OnTradingPartnersCleared, and the two handlers keep
        // _selectedTradingPartner in step.
        builder.AddComponentParameter(52, "IsMultiSelect", false);
        builder.AddComponentParameter(53, "ShowPartnersInClaimsContext", true);
        builder.AddComponentParameter(54, "ShowPartnersUserHasWriteAccessTo", true);
        builder.AddComponentParameter(55, "OnSingleTradingPartnersSelected", EventCallback.Factory.Create<Guid>(this, new Action<Guid>(OnTradingPartnerChange)));
        builder.AddComponentParameter(56, "OnTradingPartnersCleared", EventCallback.Factory.Create(this, new Action(OnTradingPartnerCleared)));
        builder.AddComponentParameter(57, "Id", "partner-name");
        builder.AddComponentParameter(58, "Appearance", "square");
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(59, "\n");

        builder.OpenElement(60, "div");
        builder.AddAttribute(61, "class", "eds-form-group");
        builder.OpenElement(62, "label");
        builder.AddAttribute(63, "class", "block eds-input__label");
        builder.AddAttribute(64, "for", "date-received");
        builder.AddContent(65, Languages.Features.Payments.Payments.DateReceived);
        builder.CloseElement();
        builder.AddMarkupContent(66, "\n");
        builder.OpenElement(67, "input");
        builder.AddAttribute(68, "id", "date-received");
        builder.AddAttribute(69, "class", "eds-input");
        builder.AddAttribute(70, "type", "date");
        // A native date input exchanges values as yyyy-MM-dd, so formatting here and parsing in
        // the binder below both use that pattern with the invariant culture, whatever the user's
        // locale.
        builder.AddAttribute(71, "value", BindConverter.FormatValue(_payment.DateReceived, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        builder.AddAttribute(72, "onchange", EventCallback.Factory.CreateBinder(this, new Action<DateOnly>(value => _payment.DateReceived = value), _payment.DateReceived, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        // Tells the renderer that the onchange handler updates the value attribute, so the
        // rendered value stays in sync with what the user picked.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Runs on first load and again on every parameter change, so each run resets the received date
    /// to today. The redirect for a disabled flag does not return early, and the remaining steps
    /// still run after it.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        _paymentsEnabled = await FeatureFlagService.IsEnabled(FeatureFlagNames.ClaimsPayments);
        if (!_paymentsEnabled)
        {
            NavigateToHomePage();
        }
        
        // The write-permission check and its redirect only happen when a tenant has been cascaded.
        if (ActiveTenant is not null)
        {
            await GetPermissions();
        }
        
        BreadcrumbsState.SetCurrentPage(Languages.General.Breadcrumbs.Payments, Languages.General.Breadcrumbs.Claims);
        _payment.DateReceived = DateOnly.FromDateTime(DateTime.Now);
    }

    private async Task GetPermissions()
    {
        var permissions = await PermissionsService.GetPermissionsForTenant(ActiveTenant);

        if (!permissions.HasClaimsWritePermission)
        {
            NavigateToHomePage();
        }
    }

    private async Task AddPayment()
    {
        // Setting this before the await lets the render that happens when the handler yields show
        // the Saving label and a disabled button while the request is pending.
        _isSaving = true;

        // .Value throws InvalidOperationException when no partner is selected, and the save button
        // is disabled in that state. Copying the selection here also replaces any TradingPartnerId
        // left on the payment after the picker was cleared.
        _payment.TradingPartnerId = _selectedTradingPartner.Value;

        var request = new AddClaimPaymentRequest(_payment);
        var response = await Mediator.Send(request);
        
        _isSaving = false;

        // On success the toast text is the localized template formatted with the payment
        // reference, then the page returns to the listing. Otherwise the response's ErrorPayload
        // is shown as an error toast and the user stays on the form with their input intact.
        if (response.IsSuccess)
        {
            ToastService.RaiseSuccess(String.Format(Languages.Features.Payments.Payments.PaymentSavedToastNotification, _payment.PaymentReference));
            NavigateToListing();
        }
        else
        {
            ToastService.RaiseError(response.ErrorPayload);
        }
        
        _isSaving = false;
    }

    /// <summary>
    /// Chained assignment: the picked id is stored both as the selection and on the payment.
    /// </summary>
    private void OnTradingPartnerChange(Guid partnerId) => _selectedTradingPartner = _payment.TradingPartnerId = partnerId;
    
    /// <summary>
    /// Only the selection is cleared; the payment keeps its old TradingPartnerId until AddPayment
    /// overwrites it.
    /// </summary>
    private void OnTradingPartnerCleared() => _selectedTradingPartner = null;

    /// <summary>
    /// With forceLoad false, navigation stays inside the client-side router instead of reloading
    /// the app.
    /// </summary>
    private void NavigateToListing() => NavManager.NavigateTo($"/{TenantIdentifier}/claims-payments", forceLoad: false);
    
    private void NavigateToHomePage() => NavManager.NavigateTo($"/{TenantIdentifier}", forceLoad: false);
}
