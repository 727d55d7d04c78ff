/*
 * Renders a claim's agreements as an expandable panel of tiles, one per agreement, and relays the
 * user's edits on those agreements back to the parent component through event callbacks. Each tile
 * shows the agreement's value (with any adjustment applied), type, name, tax, identifier and date
 * range. Outside edit mode, a per-tile menu opens an ERP/tax details modal or an adjustment modal.
 * In edit mode on a draft claim, tiles can be removed and an add tile opens a search modal fed by
 * a mediator request. Open/closed state is kept in the activePopup field, in flags on the
 * Agreement objects themselves, and in fields set by feature-flag lookups at initialisation.
 */
using ClaimsManagement.Client.Extensions;
using Enable.EnumDisplayName;
using Enable.Extensions;
using Enable.Design.Accordion;
using Enable.Design.Info;
using Enable.Design.Tooltips;
using ManageClaimResources = ClaimsManagement.Languages.Features.ManageClaim.ManageClaim;
using ClaimsManagement.Languages.General;
using ClaimsManagement.Client.Features.Manage.ManageClaim.ClaimAgreementDetails;
using ClaimsManagement.Client.Infrastructure.FeatureFlags;
using ClaimsManagement.Client.Infrastructure.Toast;
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Client.Features.Manage.Shared;
using ClaimsManagement.Client.Features.Manage.Shared.AdjustmentDetails;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Manage.ManageClaim;
using ClaimsManagement.Shared.Features.Manage.ManageClaim.ClaimAgreementDetails;
using ClaimsManagement.Shared.Features.Manage.Shared;
using ClaimsManagement.Shared.Features.Permissions;
using ClaimsManagement.Shared.Features.Shared;
using ClaimsManagement.Shared.Infrastructure.FeatureFlags;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ClaimsManagement.Client.Helpers;

namespace ClaimsManagement.Client.Features.Manage.ManageClaim;

[Authorize]
public class ClaimAgreements : ComponentBase
{
    /// <summary>
    /// Holds the result of the latest valid-agreements lookup and is passed to the add modal. It
    /// starts empty, is replaced only on a successful response, and becomes an empty array when
    /// that response carries a null payload.
    /// </summary>
    private ICollection<Agreement> _agreements = new List<Agreement>();
    public bool showAdjustmentModal = false;
    /// <summary>
    /// These three flags stay false until OnInitializedAsync has awaited the feature flag service,
    /// so any render before then hides the add and remove controls.
    /// </summary>
    private bool _enableAddAndRemoveClaimAgreements = false;
    private bool _categoriesFlag = false;
    /// <summary>
    /// Set once in OnInitializedAsync from ShowSettlementsInsteadOfClaims and empty until then, so
    /// a render that happens first shows an empty paragraph for draft claims.
    /// </summary>
    private string _editScheduledAgreementsMessage = "";
    private bool _showInvoicesFlag = false;
    private bool _showAddAgreementModal = false;

    /// <summary>
    /// The Agreement instances in this collection are changed in place. Modal flags, adjustment
    /// values, ERP column values and selected tax are written straight onto them, so the parent's
    /// objects change before any callback tells it.
    /// </summary>
    [Parameter, EditorRequired] public ICollection<Agreement> Agreements { get; set; } = null!;
    [Parameter, EditorRequired] public bool EnableConfigurableErpColumnsFunctionality { get; set; }
    [Parameter, EditorRequired] public bool IsAgreementDetailsEditable { get; set; }
    [Parameter, EditorRequired] public Guid ClaimId { get; set; }
    [Parameter, EditorRequired] public Guid TradingPartnerId { get; set; }
    [Parameter, EditorRequired] public TenantDetails TenantDetails { get; set; } = null!;
    [Parameter, EditorRequired] public string CurrencySymbol { get; set; } = null!;
    [Parameter, EditorRequired] public EventCallback<ClaimAgreementDetailsModel> AgreementDetailsUpdated { get; set; }
    /// <summary>
    /// Raised after the local agreement's AdjustmentValue has already been updated, carrying the
    /// agreement id and the new adjustment amount.
    /// </summary>
    [Parameter, EditorRequired] public EventCallback<(string AgreementId, decimal NewAdjustmentValue)> AdjustmentDetailsUpdated { get; set; }
    [Parameter, EditorRequired] public bool IsEditingClaim { get; set; }
    /// <summary>
    /// Receives only the agreement id. This component never removes the tile itself, so the tile
    /// goes away only if the parent changes Agreements.
    /// </summary>
    [Parameter, EditorRequired] public EventCallback<string> RemoveAgreementFromClaimToSave { get; set; }
    [Parameter, EditorRequired] public EventCallback<ICollection<Agreement>> AddAgreementsToClaimToSave { get; set; }
    [Parameter, EditorRequired] public bool ShowSettlementsInsteadOfClaims { get; set; }
    [Parameter, EditorRequired] public ClaimStatus ClaimStatus { get; set; }
    [Parameter, EditorRequired] public PermissionType UserPermissionType { get; set; }

    [Inject] private IFeatureFlagService FeatureFlagService { get; set; } = null!;
    [Inject] private EnableToastService ToastService { get; set; } = null!;
    [Inject] private IMediator Mediator { get; set; } = null!;

    /// <summary>
    /// The per-tile menu needs at least one of the two detail kinds to edit, and it is suppressed
    /// while the claim is being edited. The delete button requires IsEditingClaim, so the two
    /// top-right buttons never appear together.
    /// </summary>
    private bool ShowAgreementPanelButton => (ShowConfigurableErpColumns || ShowTaxSelection) && !IsEditingClaim;

    private bool ShowDeleteButton
    {
        // Same condition as ShowAddAgreementTile. Removing and adding both need the feature flag,
        // edit mode and a draft claim.
        get => _enableAddAndRemoveClaimAgreements && IsEditingClaim && ClaimStatus == ClaimStatus.Draft;
    }

    private bool ShowAddAgreementTile
    {
        get => _enableAddAndRemoveClaimAgreements && IsEditingClaim && ClaimStatus == ClaimStatus.Draft;
    }

    /// <summary>
    /// Needs both the parameter switch and at least one configured ERP output column. The
    /// null-conditional also covers a TenantDetails that is still null.
    /// </summary>
    private bool ShowConfigurableErpColumns => EnableConfigurableErpColumnsFunctionality && TenantDetails?.AdditionalErpOutputColumns != null && TenantDetails.AdditionalErpOutputColumns.Any();
    private bool ShowTaxSelection => TenantDetails?.TaxValues != null && TenantDetails.TaxValues.Any();
    private bool ShowMaxTenAgreementsWarning => IsEditingClaim && Agreements.Count > 10;
    /// <summary>
    /// Id of the agreement whose options menu is open, or null when none is open. A single field
    /// means at most one menu is visible at a time.
    /// </summary>
    private string activePopup = null;

    /// <summary>
    /// Sequence numbers are fixed literals per call site, and Blazor's diff uses them to match
    /// frames between renders. The same numbers repeat for every loop iteration, and gaps in the
    /// numbering have no effect.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The accordion starts open, with a large-heading h2 titled from the general Agreements
        // resource.
        builder.OpenComponent<Accordion>(0);
        builder.AddComponentParameter(1, "Open", true);
        builder.AddComponentParameter(2, "HeadingSize", Accordion.AccordionHeadingSize.Large);
        builder.AddAttribute(3, "HeaderContent", (RenderFragment)(header =>
        {
            header.OpenElement(4, "h2");
            header.AddAttribute(5, "class", "mb-0");
            header.AddContent(6, General.Agreements);
            header.CloseElement();
        }));
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(content =>
        {
            // The explanatory text switches to its read-only wording when the details modal will
            // not allow edits.
            if (ShowAgreementPanelButton)
            {
                content.OpenElement(8, "p");
                content.AddAttribute(9, "class", "pb-4 max-w-full");
                content.AddContent(10, IsAgreementDetailsEditable
                    ? ManageClaimResources.AgreementsInfoMessage
                    : ManageClaimResources.AgreementsInfoMessageReadOnlyMessage);
                content.CloseElement();
            }

            if (IsEditingClaim)
            {
                content.OpenElement(11, "div");
                content.AddAttribute(12, "class", "mb-4");

                content.OpenElement(13, "p");
                content.AddAttribute(14, "class", "pb-4 max-w-full");
                // Draft claims get the message chosen in OnInitializedAsync. Any other status gets
                // the fixed EditDraftAgreementsMessage resource.
                content.AddContent(15, ClaimStatus == ClaimStatus.Draft
                    ? _editScheduledAgreementsMessage
                    : ManageClaimResources.EditDraftAgreementsMessage);
                content.CloseElement();

                // The two warnings are independent checks on the count. An empty list gets the "no
                // agreements" warning, while a list of 11 gets the maximum-ten warning and a list
                // of exactly 10 gets neither.
                if (Agreements.Count == 0)
                {
                    content.OpenComponent<InfoMessage>(16);
                    content.AddComponentParameter(17, "Display", InfoMessage.DisplayType.Inline);
                    content.AddComponentParameter(18, "Status", InfoMessage.StatusType.Warning);
                    content.AddComponentParameter(19, "Message", ShowSettlementsInsteadOfClaims
                        ? ManageClaimResources.NoAgreementOnSettlementWarning
                        : ManageClaimResources.NoAgreementsOnClaimWarning);
                    content.CloseComponent();
                }

                if (Agreements.Count > 10)
                {
                    content.OpenComponent<InfoMessage>(20);
                    content.AddComponentParameter(21, "Display", InfoMessage.DisplayType.Inline);
                    content.AddComponentParameter(22, "Status", InfoMessage.StatusType.Warning);
                    content.AddComponentParameter(23, "Message", ShowSettlementsInsteadOfClaims
                        ? ManageClaimResources.MaxTenAgreementsOnSettlementWarning
                        : ManageClaimResources.MaxTenAgreementsOnClaimWarning);
                    content.CloseComponent();
                }

                content.CloseElement();
            }

            content.OpenElement(24, "div");
            content.AddAttribute(25, "class", "flex flex-wrap mb-3");

            // Each agreement becomes a fixed-size tile. Child elements are absolutely positioned
            // against it, which is why the tile carries the relative class.
            foreach (var agreement in Agreements)
            {
                content.OpenElement(26, "div");
                content.AddAttribute(27, "class", "agreement-tile eds-headline-tile eds-tile w-60 mr-4 mb-5 h-[11rem] relative");

                // A null Value means the amount is still being calculated. The tile then shows the
                // currency symbol with "--" and a Calculating title, and the tax line is skipped
                // further down.
                if (agreement.Value.HasValue)
                {
                    // With a non-zero adjustment the headline is the adjusted total and a tooltip
                    // shows the unadjusted value. For example, Value 1000 and AdjustmentValue -50
                    // display 950 after the currency symbol, with 1000 in the tooltip text.
                    if (agreement.AdjustmentValue != 0)
                    {
                        content.OpenElement(28, "div");
                        content.AddAttribute(29, "class", "flex flex-row align-middle");

                        content.OpenElement(30, "div");
                        content.AddAttribute(31, "class", "mb-2 text-black text-[1.5rem] font-semibold agreement-value fs-exclude");
                        content.AddContent(32, CurrencySymbol);
                        content.AddContent(33, FormatValueHelper.FormatValueWithPrecisionTwo(agreement.Value + agreement.AdjustmentValue));
                        content.CloseElement();

                        content.OpenComponent<Tooltip>(35);
                        content.AddComponentParameter(36, "class", "fs-exclude");
                        // The resource format string receives the currency symbol as argument 0
                        // and the formatted original value as argument 1.
                        content.AddComponentParameter(37, "HelpText", string.Format(
                            ManageClaimResources.AgreementAdjustmentToolTipMessage,
                            CurrencySymbol,
                            FormatValueHelper.FormatValueWithPrecisionTwo(agreement.Value)));
                        content.AddComponentParameter(38, "XPosition", XPosition.Right);
                        content.CloseComponent();

                        content.CloseElement();
                    }
                    else
                    {
                        content.OpenElement(39, "div");
                        content.AddAttribute(40, "class", "mb-2 text-black text-[1.5rem] font-semibold agreement-value fs-exclude");
                        content.AddContent(41, CurrencySymbol);
                        content.AddContent(42, FormatValueHelper.FormatValueWithPrecisionTwo(agreement.Value));
                        content.CloseElement();
                    }
                }
                else
                {
                    content.OpenElement(43, "span");
                    content.AddAttribute(44, "title", ManageClaimResources.Calculating);
                    content.AddAttribute(45, "class", "mb-2 text-black text-[1.5rem] font-semibold");
                    content.AddContent(46, CurrencySymbol);
                    content.AddContent(47, "--");
                    content.CloseElement();
                }

                content.OpenElement(48, "div");
                content.AddAttribute(49, "class", "mb-1");
                // The pill's text and colour classes all come from the agreement type. The false
                // argument is passed to the colour helper for both the pill and number
                // backgrounds.
                content.OpenComponent<InformationPill>(50);
                content.AddComponentParameter(51, "Text", agreement.Type.GetDisplayName());
                content.AddComponentParameter(52, "TextSingular", agreement.Type.GetDisplayName());
                content.AddComponentParameter(53, "PillBackgroundColourClass", AgreementTypeColourHelper.GetAgreementTypePillColour(agreement.Type, false));
                content.AddComponentParameter(54, "NumberBackgroundColourClass", AgreementTypeColourHelper.GetAgreementTypePillColour(agreement.Type, false));
                content.CloseComponent();
                content.CloseElement();

                content.OpenElement(56, "span");
                content.AddAttribute(57, "class", "mb-2 text-black truncate fs-exclude");
                content.AddContent(58, agreement.Name);
                content.CloseElement();

                // The tax line needs a base value, so it appears only when Value is known.
                // GetTaxString also applies the adjustment.
                if (agreement.Value.HasValue)
                {
                    content.OpenElement(59, "div");
                    content.AddAttribute(60, "class", "mb-2 agreement-tax");
                    content.AddContent(61, GetTaxString(agreement));
                    content.CloseElement();
                }

                // The identifier text comes from AgreementExtensions using the type, external id
                // and internal id together.
                if (ShowAgreementId(agreement))
                {
                    content.OpenElement(62, "span");
                    content.AddAttribute(63, "class", "mb-2 agreement-external-id");
                    content.AddContent(64, "Id: ");
                    content.AddContent(65, AgreementExtensions.GetAgreementIdentifierString(agreement.Type, agreement.ExternalId, agreement.InternalId));
                    content.CloseElement();
                }

                content.OpenElement(66, "span");
                content.AddAttribute(67, "class", "mb-4");
                // Both dates are shown as abbreviated month and four-digit year in the current
                // culture, joined by " - ".
                content.AddContent(68, agreement.StartDate.ToString("MMM yyyy"));
                content.AddContent(69, " - ");
                content.AddContent(70, agreement.EndDate.ToString("MMM yyyy"));
                content.CloseElement();

                if (ShowAgreementPanelButton)
                {
                    content.OpenElement(71, "button");
                    content.AddAttribute(72, "id", "agreement-toggle-button");
                    content.AddAttribute(73, "class", "p-4 absolute top-0 right-0 cursor-pointer bg-steel-10");
                    // The lambda captures this iteration's agreement, so each tile's button
                    // toggles its own id. Because the callback targets this component, it
                    // re-renders after the click.
                    content.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TogglePopup(agreement.Id)));
                    content.AddMarkupContent(75, "<svg width=\"24\" height=\"24\" viewBox=\"0 0 24 24\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><circle cx=\"12\" cy=\"12\" r=\"10\" stroke=\"var(--eds-color-steel-40, #AEBDBF)\" stroke-width=\"2\"></circle>\n\n                                \n                                <circle cx=\"12\" cy=\"8\" r=\"1.5\" fill=\"var(--eds-color-steel-40, #AEBDBF)\"></circle>\n\n                                \n                                <circle cx=\"12\" cy=\"12\" r=\"1.5\" fill=\"var(--eds-color-steel-40, #AEBDBF)\"></circle>\n\n                                \n                                <circle cx=\"12\" cy=\"16\" r=\"1.5\" fill=\"var(--eds-color-steel-40, #AEBDBF)\"></circle></svg>");
                    content.CloseElement();

                    // The options list is rendered only for the tile whose id matches activePopup,
                    // and its container takes the agreement id as its HTML id.
                    if (activePopup == agreement.Id)
                    {
                        content.OpenElement(76, "div");
                        content.AddAttribute(77, "class", "absolute top-10 right-0 bg-white border border-steel-20 p-4 rounded shadow-lg");
                        content.AddAttribute(78, "id", agreement.Id);
                        content.OpenElement(79, "ul");
                        content.AddAttribute(80, "class", "options-list");

                        content.OpenElement(81, "li");
                        content.OpenElement(82, "button");
                        content.AddAttribute(83, "id", "agreement-panel-button");
                        content.AddAttribute(84, "class", "bg-white cursor-pointer hover:bg-steel-10");
                        // Setting ShowModal on the agreement is enough to open the modal, because
                        // the event callback re-renders this component and the modal below then
                        // receives OpenModal as true.
                        content.AddAttribute(85, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenModalPanel(agreement)));
                        content.AddContent(86, "Agreement ERP Info");
                        content.CloseElement();
                        content.CloseElement();

                        content.OpenElement(88, "li");
                        content.OpenElement(89, "button");
                        content.AddAttribute(90, "id", "adjustment-panel-button");
                        content.AddAttribute(91, "class", "mt-2 bg-white cursor-pointer hover:bg-steel-10");
                        content.AddAttribute(92, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenAdjustmentPanel(agreement)));
                        content.AddContent(93, "Adjust Claim Value");
                        content.CloseElement();
                        content.CloseElement();

                        content.CloseElement();
                        content.CloseElement();
                    }

                    // Both modals are rendered for every tile whenever the menu is available.
                    // Their visibility is driven only by the per-agreement ShowModal and
                    // ShowAdjustmentModal flags.
                    content.OpenComponent<ClaimAgreementModal>(94);
                    content.AddComponentParameter(95, "Agreement", agreement);
                    content.AddComponentParameter(96, "TenantDetails", TenantDetails);
                    content.AddComponentParameter(97, "OpenModal", agreement.ShowModal);
                    content.AddComponentParameter(98, "ClaimIsEditable", IsAgreementDetailsEditable);
                    content.AddComponentParameter(99, "EnableConfigurableErpColumnsFunctionality", EnableConfigurableErpColumnsFunctionality);
                    content.AddComponentParameter(100, "ClaimId", ClaimId);
                    content.AddComponentParameter(101, "PanelClosed", EventCallback.Factory.Create<string>(this, HandlePanelClosed));
                    content.AddComponentParameter(102, "AgreementDetailsUpdated", EventCallback.Factory.Create<ClaimAgreementDetailsModel>(this, HandleAgreementDetailsUpdated));
                    content.AddComponentParameter(103, "TradingPartnerId", TradingPartnerId);
                    content.AddComponentParameter(104, "CategoriesEnabled", _categoriesFlag);
                    content.AddComponentParameter(105, "ShowInvoicesEnabled", _showInvoicesFlag);
                    content.AddComponentParameter(106, "UserPermissionType", UserPermissionType);
                    content.CloseComponent();

                    // Closing the adjustment modal reports the agreement id back to
                    // HandleAdjustmentPanelClosed, which clears the flag and the open menu.
                    content.OpenComponent<ClaimOrSettlementAdjustmentModal>(107);
                    content.AddComponentParameter(108, "Agreement", agreement);
                    content.AddComponentParameter(109, "OpenModal", agreement.ShowAdjustmentModal);
                    content.AddComponentParameter(110, "ClaimOrSettlementId", ClaimId);
                    content.AddComponentParameter(111, "ShowSettlementsInsteadOfClaims", ShowSettlementsInsteadOfClaims);
                    content.AddComponentParameter(112, "PanelClosed", EventCallback.Factory.Create<string>(this, HandleAdjustmentPanelClosed));
                    // The modal raises a (string, decimal) tuple, and this wrapper unpacks it into
                    // the id and amount arguments of HandleAdjustmentDetailsUpdated.
                    content.AddComponentParameter(113, "AdjustmentDetailsUpdated", EventCallback.Factory.Create<(string, decimal)>(this,
                        new Func<(string, decimal), Task>(args => HandleAdjustmentDetailsUpdated(args.Item1, args.Item2))));
                    content.AddComponentParameter(114, "IsSettlementsMode", false);
                    content.CloseComponent();
                }

                if (ShowDeleteButton)
                {
                    content.OpenElement(115, "button");
                    content.AddAttribute(116, "id", "agreement-delete-button");
                    content.AddAttribute(117, "class", "p-4 absolute top-0 right-0 cursor-pointer bg-steel-10");
                    // Removal is delegated entirely to the parent through
                    // RemoveAgreementFromClaimToSave.
                    content.AddAttribute(118, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(() => RemoveClaimAgreement(agreement))));
                    content.AddMarkupContent(119, "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"currentColor\" class=\"w-6 h-6\"><path fill-rule=\"evenodd\" d=\"M5.47 5.47a.75.75 0 0 1 1.06 0L12 10.94l5.47-5.47a.75.75 0 1 1 1.06 1.06L13.06 12l5.47 5.47a.75.75 0 1 1-1.06 1.06L12 13.06l-5.47 5.47a.75.75 0 0 1-1.06-1.06L10.94 12 5.47 6.53a.75.75 0 0 1 0-1.06Z\" clip-rule=\"evenodd\" fill=\"var(--eds-color-steel-40, #AEBDBF)\"></path></svg>");
                    content.CloseElement();
                }

                content.CloseElement();
            }

            // The add tile sits after all agreement tiles. Its modal is always rendered alongside
            // it and is shown or hidden by _showAddAgreementModal.
            if (ShowAddAgreementTile)
            {
                content.OpenElement(120, "button");
                content.AddAttribute(121, "id", "agreement-add-button");
                content.AddAttribute(122, "class", "agreement-tile eds-headline-tile eds-tile w-60 mr-4 mb-5 h-[12rem] relative bg-green-10 flex items-center justify-center hover:border-green-50 hover:cursor-pointer");
                // The first click runs the lookup with no search term. The method opens the modal
                // itself once the response arrives.
                content.AddAttribute(123, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(() => GetValidAgreementsToAdd(null))));
                content.AddMarkupContent(124, "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"currentColor\" class=\"w-2/6 h-2/6\"><path fill-rule=\"evenodd\" d=\"M12 3.75a.75.75 0 0 1 .75.75v6.75h6.75a.75.75 0 0 1 0 1.5h-6.75v6.75a.75.75 0 0 1-1.5 0v-6.75H4.5a.75.75 0 0 1 0-1.5h6.75V4.5a.75.75 0 0 1 .75-.75Z\" clip-rule=\"evenodd\" fill=\"var(--eds-color-steel-40, #AEBDBF)\"></path></svg>");
                content.CloseElement();

                content.OpenComponent<AddAgreementModal>(125);
                content.AddComponentParameter(126, "ShowSettlementsInsteadOfClaims", ShowSettlementsInsteadOfClaims);
                content.AddComponentParameter(127, "OpenModal", _showAddAgreementModal);
                // Passes the current search result collection. It is replaced, not modified, on
                // each successful lookup.
                content.AddComponentParameter(128, "ValidAgreementsToAdd", _agreements);
                content.AddComponentParameter(129, "PanelClosed", EventCallback.Factory.Create<ICollection<Agreement>>(this, HandleAddAgreementsPanelClosed));
                // Each search from the modal reruns the same lookup with the typed term, again
                // excluding agreements already on the claim.
                content.AddComponentParameter(130, "SearchAgreementsToAdd", EventCallback.Factory.Create<string>(this, new Func<string, Task>(GetValidAgreementsToAdd)));
                content.AddComponentParameter(131, "IsSettlementsMode", false);
                content.CloseComponent();
            }

            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The three flag lookups run one after another. While they are pending, ComponentBase may
    /// render once with all flags false.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _enableAddAndRemoveClaimAgreements = await FeatureFlagService.IsEnabled(FeatureFlagNames.EnableAddAndRemoveClaimAgreements);
        _categoriesFlag = await FeatureFlagService.IsEnabled(FeatureFlagNames.Categories);
        _showInvoicesFlag = await FeatureFlagService.IsEnabled(FeatureFlagNames.ShowInvoicesOnClaimAgreements);
        // Chosen from the parameter value present at initialisation and not recalculated if
        // ShowSettlementsInsteadOfClaims later changes.
        _editScheduledAgreementsMessage = ShowSettlementsInsteadOfClaims
            ? ManageClaimResources.EditScheduledSettlementAgreementsMessage
            : ManageClaimResources.EditScheduledClaimAgreementsMessage;
    }

    private string FormatAgreementValue(decimal? value)
    {
        const int MILLION = 1_000_000;
        const int THOUSAND = 1_000;

        string formattedValue;

        if (value >= MILLION)
        {
            formattedValue = $"{(value / MILLION):F1}M"; // e.g., 1.2M
        }
        else if (value >= THOUSAND)
        {
            formattedValue = $"{(value / THOUSAND):F1}K"; // e.g., 3.5K
        }
        else
        {
            formattedValue = $"{value:F2}"; // e.g., 560.50
        }

        return formattedValue;
    }

    private string GetExternalId(int number) => number.ToString().PadWithZeros();
    /// <summary>
    /// &amp;&amp; binds tighter than ||, so Spa agreements always show an id. Program line
    /// agreements show one only when ExternalId is non-empty.
    /// </summary>
    private bool ShowAgreementId(Agreement agreement) => agreement.Type == AgreementType.ProgramLine && !string.IsNullOrEmpty(agreement.ExternalId) || agreement.Type == AgreementType.Spa;

    private void OpenModalPanel(Agreement agreement)
    {
        agreement.ShowModal = true;
    }

    private void OpenAdjustmentPanel(Agreement agreement)
    {
        agreement.ShowAdjustmentModal = true;
    }

    /// <summary>
    /// Closing the details modal also clears activePopup, so the tile's options menu closes with
    /// it.
    /// </summary>
    private void HandlePanelClosed(string agreementId)
    {
        // Single requires exactly one agreement with the given id and throws on none or on
        // duplicates. The null check only covers a null Agreements collection.
        var agreement = Agreements?.Single(a => a.Id == agreementId);
        if (agreement == null) return;

        activePopup = null;
        agreement.ShowModal = false;
    }

    private void HandleAdjustmentPanelClosed(string agreementId)
    {
        var agreement = Agreements?.Single(a => a.Id == agreementId);
        if (agreement == null) return;

        activePopup = null;
        agreement.ShowAdjustmentModal = false;
    }

    /// <summary>
    /// Updates the local agreement first, so the headline value and tax line show the new
    /// adjustment on the next render, and then forwards the same pair to the parent.
    /// </summary>
    private async Task HandleAdjustmentDetailsUpdated(string agreementId, decimal newAdjustmentValue)
    {
        var agreement = Agreements?.Single(a => a.Id == agreementId);
        if (agreement == null) return;
        agreement.AdjustmentValue = newAdjustmentValue;
        await AdjustmentDetailsUpdated.InvokeAsync((agreementId, newAdjustmentValue));
    }

    /// <summary>
    /// Copies the ERP column values and selected tax from the modal's model onto the matching
    /// agreement before forwarding the unchanged model to AgreementDetailsUpdated.
    /// </summary>
    private async Task HandleAgreementDetailsUpdated(ClaimAgreementDetailsModel detailsModel)
    {
        var agreement = Agreements?.Single(a => a.Id == detailsModel.AgreementId);
        if (agreement == null) return;

        agreement.ErpColumnHeaderValues = detailsModel.ErpColumnValues;
        agreement.SelectedTax = detailsModel.SelectedTax;

        await AgreementDetailsUpdated.InvokeAsync(detailsModel);
    }

    /// <summary>
    /// Tax is the adjusted value times the selected rate, divided by 100, so the rate is treated as
    /// a percentage. For example, Value 1000, adjustment -50 and Rate 20 give 950 × 20 / 100 = 190.
    /// With no selected tax, "--" is shown instead.
    /// </summary>
    private string GetTaxString(Agreement agreement)
    {
        var maxTaxDecimals = 100;

        var taxValue = agreement.SelectedTax is null
            ? "--"
            : CurrencySymbol + FormatValueHelper.FormatValueWithPrecisionTwo((agreement.Value + agreement.AdjustmentValue) * agreement.SelectedTax.Rate / maxTaxDecimals);

        return string.Format(ManageClaimResources.Tax_Value, taxValue);
    }

    /// <summary>
    /// The selected agreements are passed on only when the parent bound the callback. The call is
    /// not awaited, so the modal flag is cleared without waiting for the parent's handler.
    /// </summary>
    private void HandleAddAgreementsPanelClosed(ICollection<Agreement> agreements)
    {
        if (AddAgreementsToClaimToSave.HasDelegate)
        {
            AddAgreementsToClaimToSave.InvokeAsync(agreements);
        }
        _showAddAgreementModal = false;
    }

    private async Task RemoveClaimAgreement(Agreement claimAgreement)
    {
        await RemoveAgreementFromClaimToSave.InvokeAsync(claimAgreement.Id);
    }

    /// <summary>
    /// Serves both the add tile (null term) and the modal's search box. The request carries the ids
    /// of every agreement currently on the claim along with the claim id.
    /// </summary>
    private async Task GetValidAgreementsToAdd(string searchTerm = null)
    {
        var request = new GetValidAgreementsToAddToClaimRequest
        {
            AgreementIdsOnClaim = Agreements.Select(o => o.Id).ToList(),
            ClaimId = ClaimId,
            SearchTerm = searchTerm
        };

        var response = await Mediator.Send(request);
        // The modal is opened whether or not the request succeeded. There is no await between this
        // line and the payload assignment, so the next render shows the modal together with the
        // new list.
        _showAddAgreementModal = true;

        if (response.IsSuccess)
        {
            _agreements = response.Payload ?? Array.Empty<Agreement>();
        }
        else
        {
            // On failure an error toast is raised and the previous _agreements list is kept, so
            // the modal shows the last successful result.
            ToastService.RaiseError(ManageClaimResources.ErrorRetrievingAgreementsToAdd);
        }
    }

    /// <summary>
    /// Clicking the open tile's button again closes its menu. Clicking another tile's button moves
    /// the menu there.
    /// </summary>
    private void TogglePopup(string id)
    {
        activePopup = activePopup == id ? null : id;
    }
}
