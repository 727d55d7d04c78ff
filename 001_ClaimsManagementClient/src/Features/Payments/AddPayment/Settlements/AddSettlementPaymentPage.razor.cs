/*
 * A Blazor page, built by hand in BuildRenderTree, where a user enters a settlement payment
 * (value, reference, partner and date received) and submits it through MediatR as an
 * AddSettlementPaymentRequest. When parameters are set it checks the payments feature flag and,
 * once the tenant is known, settlements write permission, and redirects to the tenant home page if
 * either fails. It then sets the breadcrumbs and defaults the date to today. All inputs write into
 * the single _payment instance, while the partner picker callbacks keep _selectedTradingPartner in
 * step and gate the save button. A successful save shows a toast and returns to the settlements
 * list, and a failure shows the handler's error text.
 */
using Blazored.FluentValidation;
using Blazored.Toast.Configuration;
using ClaimsManagement.Client.Features.Permissions;
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Client.Features.Shared.PartnerPicker;
using ClaimsManagement.Client.Infrastructure.Toast;
using ClaimsManagement.Client.State;
using ClaimsManagement.Languages.General;
using ClaimsManagement.Shared.Features.Payments.AddPayment.Settlements;
using ClaimsManagement.Shared.Features.Payments.Shared;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Globalization;
using System.Linq.Expressions;
using ClaimsManagement.Client.Infrastructure.FeatureFlags;
using ClaimsManagement.Shared.Infrastructure.FeatureFlags;

namespace ClaimsManagement.Client.Features.Payments.AddPayment.Settlements;

using ClaimsManagement.Languages.Features.Payments;

[Authorize]
[Route("/{TenantIdentifier}/add-settlement-payment")]
public class AddSettlementPaymentPage : ComponentBase
{
    [Inject] private IMediator Mediator { get; set; } = default!;
    [Inject] private IPermissionsService PermissionsService { get; set; } = default!;
    [Inject] private EnableToastService ToastService { get; set; } = default!;
    [Inject] private IFeatureFlagService FeatureFlagService { get; set; } = default!;
    [Inject] private NavigationManager NavManager { get; set; } = default!;
    [Inject] private BreadcrumbsState BreadcrumbsState { get; set; } = default!;

    [CascadingParameter] private TenantSettingMapping ActiveTenant { get; set; } = default!;

    [Parameter] public string TenantIdentifier { get; set; } = default!;

    /// <summary>
    /// The same instance serves as the EditForm model, the target of every input binding and the
    /// payload sent on save; because it is readonly, the form keeps the same model reference across
    /// renders.
    /// </summary>
    private readonly Payment _payment = new();

    private bool _paymentsEnabled;
    private Guid? _selectedTradingPartner;
    private bool _isSaving;

    /// <summary>
    /// Example: with a partner picked and no save running, the button is enabled; clearing the
    /// partner or starting a save disables it. AddPayment reads _selectedTradingPartner!.Value and
    /// relies on this gating.
    /// </summary>
    private bool SaveButtonDisabled => _isSaving || !_selectedTradingPartner.HasValue;

    private string SaveMessage => _isSaving ? General.Saving : General.Save;

    /// <summary>
    /// The sequence numbers are literal constants and must stay unique and in source order within
    /// this method so that render diffing matches frames between renders. The form body is a
    /// separate fragment with its own numbering.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "grow p-8 flex flex-col h-[calc(100%-4rem)]");

        builder.OpenElement(2, "h1");
        builder.AddContent(3, Payments.AddPaymentHeader);
        builder.CloseElement();

        // The form carries an id so that the save button, rendered outside it in the control
        // region, can submit it through its form attribute. OnValidSubmit calls AddPayment only
        // after validation passes.
        builder.OpenComponent<EditForm>(4);
        builder.AddComponentParameter(5, "id", "addClaimForm");
        builder.AddComponentParameter(6, "class", "eds-stack eds-spacing--4");
        builder.AddComponentParameter(7, "Model", _payment);
        builder.AddComponentParameter(8, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, AddPayment));
        // The EditContext argument is ignored; the fields come from BuildFormFields.
        builder.AddComponentParameter(9, "ChildContent", (RenderFragment<EditContext>)(_ => BuildFormFields));
        builder.CloseComponent();

        builder.CloseElement();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "eds-control-region py-4 px-8");

        builder.OpenElement(12, "button");
        builder.AddAttribute(13, "class", "eds-button eds-button--prominent");
        builder.AddAttribute(14, "form", "addClaimForm");
        builder.AddAttribute(15, "Disabled", SaveButtonDisabled);
        builder.AddAttribute(16, "type", "submit");
        builder.AddAttribute(17, "aria-label", SaveMessage);
        builder.AddContent(18, SaveMessage);
        builder.CloseElement();

        builder.OpenElement(19, "button");
        builder.AddAttribute(20, "class", "eds-button");
        // Cancel only navigates to the listing and sends nothing to the server.
        builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToListing));
        builder.AddAttribute(22, "type", "submit");
        builder.AddAttribute(23, "aria-label", General.Cancel);
        builder.AddContent(24, General.Cancel);
        builder.CloseElement();

        builder.CloseElement();
    }

    private void BuildFormFields(RenderTreeBuilder builder)
    {
        // Attaches FluentValidation to the EditForm's EditContext, so the validator rules for
        // Payment feed the ValidationMessage components below.
        builder.OpenComponent<FluentValidationValidator>(0);
        builder.CloseComponent();

        builder.OpenElement(1, "fieldset");
        builder.AddAttribute(2, "class", "eds-fieldset pl-0");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "eds-grid-form eds-grid--size-65");
        builder.OpenElement(5, "div");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "eds-form-group");
        builder.OpenElement(8, "label");
        builder.AddAttribute(9, "class", "block eds-input__label");
        builder.AddAttribute(10, "for", "payment-value");
        builder.AddContent(11, General.Value);
        builder.CloseElement();
        builder.OpenComponent<InputNumber<decimal>>(12);
        builder.AddComponentParameter(13, "class", "eds-input");
        builder.AddComponentParameter(14, "id", "payment-value");
        builder.AddComponentParameter(15, "Value", _payment.Value);
        // Value, ValueChanged and ValueExpression together are what @bind-Value generates. The
        // expression identifies the field so that validation messages attach to _payment.Value.
        builder.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<decimal>(this, (decimal value) => _payment.Value = value));
        builder.AddComponentParameter(17, "ValueExpression", (Expression<Func<decimal>>)(() => _payment.Value));
        builder.CloseComponent();
        builder.OpenComponent<ValidationMessage<decimal>>(18);
        builder.AddComponentParameter(19, "class", "pt-2");
        builder.AddComponentParameter(20, "For", (Expression<Func<decimal>>)(() => _payment.Value));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "eds-form-group");
        builder.OpenElement(23, "label");
        builder.AddAttribute(24, "class", "block eds-input__label");
        builder.AddAttribute(25, "for", "payment-reference");
        builder.AddContent(26, Payments.PaymentReference);
        builder.CloseElement();
        builder.OpenComponent<InputText>(27);
        builder.AddComponentParameter(28, "class", "eds-input fs-exclude");
        builder.AddComponentParameter(29, "id", "payment-reference");
        builder.AddComponentParameter(30, "DisplayName", Payments.PaymentReference);
        builder.AddComponentParameter(31, "Value", _payment.PaymentReference);
        builder.AddComponentParameter(32, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => _payment.PaymentReference = value));
        builder.AddComponentParameter(33, "ValueExpression", (Expression<Func<string>>)(() => _payment.PaymentReference));
        builder.CloseComponent();
        builder.OpenComponent<ValidationMessage<string>>(34);
        builder.AddComponentParameter(35, "class", "pt-2");
        builder.AddComponentParameter(36, "For", (Expression<Func<string>>)(() => _payment.PaymentReference));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "eds-form-group fs-exclude");
        builder.OpenElement(39, "label");
        builder.AddAttribute(40, "class", "block eds-input__label");
        builder.AddAttribute(41, "for", "partner-name");
        builder.AddContent(42, General.Partner);
        builder.CloseElement();
        // The picker allows a single partner, limited to those the user can write to. Its selected
        // and cleared callbacks are the only places that change _selectedTradingPartner.
        builder.OpenComponent<PartnerPicker>(43);
        builder.AddComponentParameter(44, "IsMultiSelect", false);
        builder.AddComponentParameter(45, "ShowPartnersInClaimsContext", false);
        builder.AddComponentParameter(46, "ShowPartnersUserHasWriteAccessTo", true);
        builder.AddComponentParameter(47, "OnSingleTradingPartnersSelected", EventCallback.Factory.Create<Guid>(this, OnTradingPartnerChange));
        builder.AddComponentParameter(48, "OnTradingPartnersCleared", EventCallback.Factory.Create(this, OnTradingPartnerCleared));
        builder.AddComponentParameter(49, "Id", "partner-name");
        builder.AddComponentParameter(50, "Appearance", "square");
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(51, "div");
        builder.AddAttribute(52, "class", "eds-form-group");
        builder.OpenElement(53, "label");
        builder.AddAttribute(54, "class", "block eds-input__label");
        builder.AddAttribute(55, "for", "date-received");
        builder.AddContent(56, Payments.DateReceived);
        builder.CloseElement();
        builder.OpenElement(57, "input");
        builder.AddAttribute(58, "id", "date-received");
        builder.AddAttribute(59, "class", "eds-input");
        builder.AddAttribute(60, "type", "date");
        // A native date input exchanges values as yyyy-MM-dd, so formatting here and parsing in
        // the binder both use that pattern with the invariant culture, independent of the user's
        // locale.
        builder.AddAttribute(61, "value", BindConverter.FormatValue(_payment.DateReceived, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        builder.AddAttribute(62, "onchange", EventCallback.Factory.CreateBinder(this, (DateOnly value) => _payment.DateReceived = value, _payment.DateReceived, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        // Marks value as an attribute the browser changes itself, so the renderer treats it as
        // bound, as @bind would.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// This runs on every parameter update, not only the first, and each run resets DateReceived to
    /// today, replacing any date the user picked earlier.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        _paymentsEnabled = await FeatureFlagService.IsEnabled(FeatureFlagNames.ClaimsPayments);
        if (!_paymentsEnabled)
        {
            NavigateToHomePage();
        }
        if (ActiveTenant is not null)
        {
            await GetPermissions();
        }
        BreadcrumbsState.SetCurrentPage(Breadcrumbs.Payments, Breadcrumbs.Settlements);
        _payment.DateReceived = DateOnly.FromDateTime(DateTime.Now);
    }

    private async Task GetPermissions()
    {
        // Permissions are per tenant, so this runs only once the cascading ActiveTenant is set.
        var permissions = await PermissionsService.GetPermissionsForTenant(ActiveTenant);
        // A user without settlements write permission is redirected to the tenant home page.
        if (!permissions.HasSettlementsWritePermission)
        {
            NavigateToHomePage();
        }
    }

    /// <summary>
    /// Reached only through the EditForm's valid-submit callback. The partner is copied into the
    /// payment again because clearing the picker leaves the old id on _payment.
    /// </summary>
    private async Task AddPayment()
    {
        _isSaving = true;
        _payment.TradingPartnerId = _selectedTradingPartner!.Value;

        // The handler turns HTTP failures and exceptions into an error Result, so this call needs
        // no try block of its own.
        var result = await Mediator.Send(new AddSettlementPaymentRequest(_payment));
        // Clearing the flag before the toasts lets the save button re-enable after a failed save,
        // so the user can retry.
        _isSaving = false;

        if (result.IsSuccess)
        {
            ToastService.RaiseSuccess(string.Format(Payments.PaymentSavedToastNotification, _payment.PaymentReference));
            NavigateToListing();
        }
        else
        {
            // ErrorPayload is the handler's message, for example the duplicate-reference notice
            // after a 409.
            ToastService.RaiseError(result.ErrorPayload);
        }
        _isSaving = false;
    }

    private void OnTradingPartnerChange(Guid partnerId)
    {
        _selectedTradingPartner = partnerId;
        // Writing the id to the model at once keeps _payment aligned with the picker before
        // submit.
        _payment.TradingPartnerId = partnerId;
    }

    private void OnTradingPartnerCleared()
    {
        // Only the selection is cleared, which disables saving; _payment.TradingPartnerId keeps
        // its old value until a new partner is picked or AddPayment overwrites it.
        _selectedTradingPartner = null;
    }
    
    private void NavigateToListing()
    {
        // Both navigation targets are built from the TenantIdentifier route parameter, so the user
        // stays within the same tenant.
        NavManager.NavigateTo($"/{TenantIdentifier}/settlements-payments");
    }
    private void NavigateToHomePage()
    {
        NavManager.NavigateTo($"/{TenantIdentifier}");
    }
}
