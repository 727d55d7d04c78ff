/*
 * Renders a settlement's agreements inside an open accordion as a row of tiles. Each tile shows
 * the effective value, a type pill, the name, the tax, an optional identifier and the date range.
 * Three feature flags read once at initialization, together with the editing state and settlement
 * status parameters, decide whether a tile gets a details-panel button or a delete button, and
 * whether an add tile follows the row. Whether a details modal is open is kept on each agreement's
 * ShowModal flag: the panel button sets it, and the modal's close callback clears it by agreement
 * id. Adding and removing only raise callbacks to the parent. The candidates for the add modal
 * come from a mediator request sent when the add tile is clicked or the modal searches.
 */
using System.Linq;
using ClaimsManagement.Client.Extensions;
using ClaimsManagement.Client.Helpers;
using ClaimsManagement.Client.Infrastructure.FeatureFlags;
using ClaimsManagement.Client.Infrastructure.Toast;
using ClaimsManagement.Shared.Features.Manage.ManageSettlement;
using ClaimsManagement.Shared.Features.Manage.Shared;
using ClaimsManagement.Shared.Features.Manage.ManageSettlement.SettlementAgreementDetails;
using ClaimsManagement.Shared.Features.Shared;
using ClaimsManagement.Shared.Infrastructure.FeatureFlags;
using Enable.EnumDisplayName;
using Enable.Extensions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MediatR;
using PermissionType = ClaimsManagement.Shared.Features.Permissions.PermissionType;
using Accordion = Enable.Design.Accordion.Accordion;
using InfoMessage = Enable.Design.Info.InfoMessage;
using Tooltip = Enable.Design.Tooltips.Tooltip;
using XPosition = Enable.Design.Tooltips.XPosition;
using InformationPill = ClaimsManagement.Client.Features.Shared.InformationPill;
using AddAgreementModal = ClaimsManagement.Client.Features.Manage.Shared.AddAgreementModal;
using SettlementAgreementModal = ClaimsManagement.Client.Features.Manage.ManageSettlement.SettlementAgreementDetails.SettlementAgreementModal;

namespace ClaimsManagement.Client.Features.Manage.ManageSettlement;

/// <summary>
/// Access requires an authenticated user through the authorization attribute; everything else
/// depends on the parameters supplied by the parent and the flags loaded in OnInitializedAsync.
/// </summary>
[Authorize]
public class SettlementAgreements : ComponentBase
{
    [Inject] 
    private IFeatureFlagService FeatureFlagService { get; set; } = null!;
    [Inject]
    private EnableToastService ToastService { get; set; } = null!;
    [Inject]
    private IMediator Mediator { get; set; } = null!;
    
    /// <summary>
    /// Must not be null: the render code reads Count and enumerates it without a null check, unlike
    /// the handlers below, which use a null-conditional.
    /// </summary>
    [Parameter, EditorRequired]
    public ICollection<Agreement> Agreements { get; set; } = null!;
    
    [Parameter, EditorRequired]
    public bool EnableConfigurableErpColumnsFunctionality { get; set; } = false;

    [Parameter, EditorRequired]
    public bool IsAgreementDetailsEditable { get; set; } = false;
    
    [Parameter, EditorRequired]
    public Guid SettlementId { get; set; } = new();
    
    [Parameter, EditorRequired]
    public Guid TradingPartnerId { get; set; } = new();
    
    [Parameter, EditorRequired]
    public TenantDetails TenantDetails { get; set; } = null!;
    
    [Parameter, EditorRequired]
    public string CurrencySymbol { get; set; } = null!;
    
    [Parameter, EditorRequired]
    public EventCallback<SettlementAgreementDetailsModel> AgreementDetailsUpdated { get; set; }
    
    /// <summary>
    /// Set once from a feature flag and never refreshed afterwards; it gates both the delete
    /// buttons and the add tile.
    /// </summary>
    private bool _enableAddAndRemoveSettlementAgreements;
    private bool _categoriesFlag;
    
    [Parameter, EditorRequired]
    public bool IsEditingSettlement { get; set; }

    /// <summary>
    /// The panel button and the delete button share the same top-right position, but they never
    /// appear together, because this requires not editing and ShowDeleteButton requires editing.
    /// </summary>
    private bool ShowAgreementPanelButton => (ShowConfigurableErpColumns || ShowTaxSelection) && !IsEditingSettlement;

    [Parameter, EditorRequired]
    public EventCallback<string> RemoveAgreementFromSettlementToSave { get; set; }
    
    /// <summary>
    /// Has the same condition as ShowAddAgreementTile, so while editing a scheduled settlement with
    /// the flag on, every tile gets a delete button and the add tile is shown as well.
    /// </summary>
    private bool ShowDeleteButton =>
        _enableAddAndRemoveSettlementAgreements
        && IsEditingSettlement
        && SettlementStatus == ClaimStatus.Scheduled;

    [Parameter, EditorRequired]
    public EventCallback<ICollection<Agreement>> AddAgreementsToSettlementToSave { get; set; }
    
    private bool ShowAddAgreementTile => _enableAddAndRemoveSettlementAgreements && IsEditingSettlement && SettlementStatus == ClaimStatus.Scheduled;

    [Parameter, EditorRequired] 
    public bool ShowSettlementsInsteadOfClaims { get; set; }

    /// <summary>
    /// True only when the parent enables the functionality and the tenant defines at least one
    /// additional ERP output column; a null TenantDetails or column list counts as none.
    /// </summary>
    private bool ShowConfigurableErpColumns =>
        EnableConfigurableErpColumnsFunctionality && (TenantDetails?.AdditionalErpOutputColumns?.Any() ?? false);
    private bool ShowTaxSelection => TenantDetails?.TaxValues != null && TenantDetails.TaxValues.Any();
    
    /// <summary>
    /// Stays null until OnInitializedAsync finishes, so a render that happens before then shows no
    /// text for a scheduled settlement.
    /// </summary>
    private string _editScheduledAgreementsMessage;
    /// <summary>
    /// The check is strictly greater than ten: with 10 agreements there is no warning, and with 11
    /// there is one, but only while editing.
    /// </summary>
    private bool ShowMaxTenAgreementsWarning => IsEditingSettlement && Agreements.Count > 10;

    private bool _showInvoicesFlag;
    private bool _showAddAgreementModal;

    /// <summary>
    /// Holds the candidates from the last successful lookup; a failed lookup leaves the previous
    /// list in place.
    /// </summary>
    private ICollection<Agreement> _agreements = new List<Agreement>();
    
    [Parameter, EditorRequired]
    public ClaimStatus SettlementStatus { get; set; }

    [Parameter, EditorRequired]
    public PermissionType UserPermissionType { get; set; }

    /// <summary>
    /// The fs-exclude class is applied to elements that show agreement values and names.
    /// </summary>
    private const string ValueClass = "mb-2 text-black text-[1.5rem] font-semibold agreement-value fs-exclude";
    private const string TileButtonClass = "p-4 absolute top-0 right-0 cursor-pointer bg-steel-10";

    /// <summary>
    /// Inserted as raw markup into the panel button.
    /// </summary>
    private const string PanelIconMarkup = "<svg width=\"18\" height=\"18\" viewBox=\"0 0 18 18\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><path fill-rule=\"evenodd\" clip-rule=\"evenodd\" d=\"M1.5 7.5H5V6H1C0.447715 6 0 6.44772 0 7V17C0 17.5523 0.447715 18 1 18H11C11.5523 18 12 17.5523 12 17V13H10.5V16.5H1.5V7.5Z\" fill=\"var(--eds-color-steel-40, #AEBDBF)\"></path>\n<mask id=\"path-2-inside-1_1_29\" fill=\"white\"><rect x=\"6\" width=\"12\" height=\"12\" rx=\"1\"></rect></mask>\n<rect x=\"6\" width=\"12\" height=\"12\" rx=\"1\" stroke=\"var(--eds-color-steel-40, #AEBDBF)\" stroke-width=\"3\" mask=\"url(#path-2-inside-1_1_29)\"></rect></svg>";

    private const string DeleteIconMarkup = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"currentColor\" class=\"w-6 h-6\"><path fill-rule=\"evenodd\" d=\"M5.47 5.47a.75.75 0 0 1 1.06 0L12 10.94l5.47-5.47a.75.75 0 1 1 1.06 1.06L13.06 12l5.47 5.47a.75.75 0 1 1-1.06 1.06L12 13.06l-5.47 5.47a.75.75 0 0 1-1.06-1.06L10.94 12 5.47 6.53a.75.75 0 0 1 0-1.06Z\" clip-rule=\"evenodd\" fill=\"var(--eds-color-steel-40, #AEBDBF)\"></path></svg>";

    private const string AddIconMarkup = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"currentColor\" class=\"w-2/6 h-2/6\"><path fill-rule=\"evenodd\" d=\"M12 3.75a.75.75 0 0 1 .75.75v6.75h6.75a.75.75 0 0 1 0 1.5h-6.75v6.75a.75.75 0 0 1-1.5 0v-6.75H4.5a.75.75 0 0 1 0-1.5h6.75V4.5a.75.75 0 0 1 .75-.75Z\" clip-rule=\"evenodd\" fill=\"var(--eds-color-steel-40, #AEBDBF)\"></path></svg>";

    /// <summary>
    /// The sequence numbers are fixed literals, so the renderer's diff matches each element by its
    /// position in this code from one render to the next.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Accordion>(0);
        builder.AddComponentParameter(1, "Open", true);
        builder.AddComponentParameter(2, "HeadingSize", Accordion.AccordionHeadingSize.Large);
        builder.AddAttribute(3, "HeaderContent", (RenderFragment)(header =>
        {
            header.OpenElement(4, "h2");
            header.AddAttribute(5, "class", "mb-0");
            header.AddContent(6, Languages.General.General.Agreements);
            header.CloseElement();
        }));
        // The body is built by BuildAgreementsContent, which carries on the sequence numbering
        // from 8.
        builder.AddAttribute(7, "ChildContent", (RenderFragment)BuildAgreementsContent);
        builder.CloseComponent();
    }

    private void BuildAgreementsContent(RenderTreeBuilder content)
    {
        // The info text depends on whether agreement details can be edited; it only appears when a
        // panel button will be shown.
        if (ShowAgreementPanelButton)
        {
            content.OpenElement(8, "p");
            content.AddAttribute(9, "class", "pb-4 max-w-full");
            content.AddContent(10, IsAgreementDetailsEditable
                ? Languages.Features.ManageClaim.ManageClaim.AgreementsInfoMessage
                : Languages.Features.ManageClaim.ManageClaim.AgreementsInfoMessageReadOnlyMessage);
            content.CloseElement();
        }

        // While editing, the text differs by status: the scheduled message is loaded at
        // initialization, and every other status gets the draft message.
        if (IsEditingSettlement)
        {
            content.OpenElement(11, "div");
            content.AddAttribute(12, "class", "mb-4");
            content.OpenElement(13, "p");
            content.AddAttribute(14, "class", "pb-4 max-w-full");
            content.AddContent(15, SettlementStatus == ClaimStatus.Scheduled
                ? _editScheduledAgreementsMessage
                : Languages.Features.ManageClaim.ManageClaim.EditDraftAgreementsMessage);
            content.CloseElement();

            // Both warnings can show at once only if zero and more than ten agreements could both
            // be true, which they can't, so at most one of them appears.
            if (Agreements.Count == 0)
            {
                content.OpenComponent<InfoMessage>(16);
                content.AddComponentParameter(17, "Display", InfoMessage.DisplayType.Inline);
                content.AddComponentParameter(18, "Status", InfoMessage.StatusType.Warning);
                content.AddComponentParameter(19, "Message", Languages.Features.ManageClaim.ManageClaim.NoAgreementOnSettlementWarning);
                content.CloseComponent();
            }

            if (ShowMaxTenAgreementsWarning)
            {
                content.OpenComponent<InfoMessage>(20);
                content.AddComponentParameter(21, "Display", InfoMessage.DisplayType.Inline);
                content.AddComponentParameter(22, "Status", InfoMessage.StatusType.Warning);
                content.AddComponentParameter(23, "Message", Languages.Features.ManageClaim.ManageClaim.MaxTenAgreementsOnSettlementWarning);
                content.CloseComponent();
            }

            content.CloseElement();
        }

        content.OpenElement(24, "div");
        content.AddAttribute(25, "class", "flex flex-wrap mb-3");

        // The same sequence numbers are reused on every pass of the loop; tiles have no key, so
        // re-rendering matches them by their position in the list.
        foreach (var agreement in Agreements)
        {
            content.OpenElement(26, "div");
            content.AddAttribute(27, "class", "agreement-tile eds-headline-tile eds-tile w-60 mr-4 mb-5 h-[11rem] relative");

            if (agreement.Value.HasValue)
            {
                // A nonzero adjustment shows the adjusted total with a tooltip for the base value.
                // For example, a Value of 500 with an AdjustmentValue of -50 shows 450 in the tile
                // and 500 in the tooltip.
                if (agreement.AdjustmentValue != 0)
                {
                    content.OpenElement(28, "div");
                    content.AddAttribute(29, "class", "flex flex-row align-middle");
                    content.OpenElement(30, "div");
                    content.AddAttribute(31, "class", ValueClass);
                    content.AddContent(32, CurrencySymbol);
                    content.AddContent(33, (agreement.Value + agreement.AdjustmentValue).FormatValueWithPrecisionTwo());
                    content.CloseElement();
                    content.AddMarkupContent(34, " ");
                    content.OpenComponent<Tooltip>(35);
                    content.AddComponentParameter(36, "class", "fs-exclude");
                    content.AddComponentParameter(37, "HelpText", string.Format(
                        Languages.Features.ManageClaim.ManageClaim.AgreementAdjustmentToolTipMessage,
                        CurrencySymbol,
                        agreement.Value.FormatValueWithPrecisionTwo()));
                    content.AddComponentParameter(38, "XPosition", XPosition.Left);
                    content.CloseComponent();
                    content.CloseElement();
                }
                else
                {
                    content.OpenElement(39, "div");
                    content.AddAttribute(40, "class", ValueClass);
                    content.AddContent(41, CurrencySymbol);
                    content.AddContent(42, agreement.Value.FormatValueWithPrecisionTwo());
                    content.CloseElement();
                }
            }
            else
            {
                // A missing value means the amount is not available yet: the currency symbol is
                // shown with "--", and the element's title is the Calculating text.
                content.OpenElement(43, "span");
                content.AddAttribute(44, "title", Languages.Features.ManageClaim.ManageClaim.Calculating);
                content.AddAttribute(45, "class", "mb-2 text-black text-[1.5rem] font-semibold");
                content.AddContent(46, CurrencySymbol);
                content.AddContent(47, "--");
                content.CloseElement();
            }

            var typeName = agreement.Type.GetDisplayName();
            var pillColour = AgreementTypeColourHelper.GetAgreementTypePillColour(agreement.Type, false);

            content.OpenElement(48, "div");
            content.AddAttribute(49, "class", "mb-1");
            content.OpenComponent<InformationPill>(50);
            content.AddComponentParameter(51, "Text", typeName);
            content.AddComponentParameter(52, "TextSingular", typeName);
            content.AddComponentParameter(53, "PillBackgroundColourClass", pillColour);
            content.AddComponentParameter(54, "NumberBackgroundColourClass", pillColour);
            content.CloseComponent();
            content.CloseElement();
            content.AddMarkupContent(55, " ");

            content.OpenElement(56, "span");
            content.AddAttribute(57, "class", "mb-2 text-black truncate fs-exclude");
            content.AddContent(58, agreement.Name);
            content.CloseElement();

            // The tax line appears only when a value exists, matching GetTaxString, which would
            // otherwise multiply a null value.
            if (agreement.Value.HasValue)
            {
                content.OpenElement(59, "div");
                content.AddAttribute(60, "class", "mb-2 agreement-tax");
                content.AddContent(61, GetTaxString(agreement));
                content.CloseElement();
            }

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
            content.AddContent(68, agreement.StartDate.ToString("MMM yyyy"));
            content.AddContent(69, " - ");
            content.AddContent(70, agreement.EndDate.ToString("MMM yyyy"));
            content.CloseElement();

            if (ShowAgreementPanelButton)
            {
                content.OpenElement(71, "button");
                content.AddAttribute(72, "id", "agreement-panel-button");
                content.AddAttribute(73, "class", TileButtonClass);
                // The lambda captures the loop's agreement, so each button opens its own tile's
                // modal; an EventCallback bound to this component also re-renders it after the
                // handler runs.
                content.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenModalPanel(agreement)));
                content.AddMarkupContent(75, PanelIconMarkup);
                content.CloseElement();

                // One modal instance is rendered per tile, and it is opened or closed through
                // OpenModal, which is read from that agreement's ShowModal flag.
                content.OpenComponent<SettlementAgreementModal>(76);
                content.AddComponentParameter(77, "Agreement", agreement);
                content.AddComponentParameter(78, "TenantDetails", TenantDetails);
                content.AddComponentParameter(79, "OpenModal", agreement.ShowModal);
                content.AddComponentParameter(80, "SettlementIsEditable", IsAgreementDetailsEditable);
                content.AddComponentParameter(81, "EnableConfigurableErpColumnsFunctionality", EnableConfigurableErpColumnsFunctionality);
                content.AddComponentParameter(82, "SettlementId", SettlementId);
                // The modal reports its close with the agreement id, which HandlePanelClosed uses
                // to find the tile and clear its flag.
                content.AddComponentParameter(83, "PanelClosed", EventCallback.Factory.Create<string>(this, HandlePanelClosed));
                content.AddComponentParameter(84, "AgreementDetailsUpdated", EventCallback.Factory.Create<SettlementAgreementDetailsModel>(this, HandleAgreementDetailsUpdated));
                content.AddComponentParameter(85, "TradingPartnerId", TradingPartnerId);
                content.AddComponentParameter(86, "CategoriesEnabled", _categoriesFlag);
                content.AddComponentParameter(87, "ShowInvoicesEnabled", _showInvoicesFlag);
                content.AddComponentParameter(88, "UserPermissionType", UserPermissionType);
                content.CloseComponent();
            }

            if (ShowDeleteButton)
            {
                content.OpenElement(89, "button");
                content.AddAttribute(90, "id", "agreement-delete-button");
                content.AddAttribute(91, "class", TileButtonClass);
                content.AddAttribute(92, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveSettlementAgreement(agreement)));
                content.AddMarkupContent(93, DeleteIconMarkup);
                content.CloseElement();
            }

            content.CloseElement();
        }

        if (ShowAddAgreementTile)
        {
            content.OpenElement(94, "button");
            content.AddAttribute(95, "id", "agreement-add-button");
            content.AddAttribute(96, "class", "agreement-tile eds-headline-tile eds-tile w-60 mr-4 mb-5 h-[12rem] relative bg-green-10 flex items-center justify-center hover:border-green-50 hover:cursor-pointer");
            // Clicking the tile fetches candidates with no search term, and the fetch also opens
            // the modal.
            content.AddAttribute(97, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GetValidAgreementsToAdd(null)));
            content.AddMarkupContent(98, AddIconMarkup);
            content.CloseElement();

            content.OpenComponent<AddAgreementModal>(99);
            content.AddComponentParameter(100, "ShowSettlementsInsteadOfClaims", ShowSettlementsInsteadOfClaims);
            content.AddComponentParameter(101, "OpenModal", _showAddAgreementModal);
            // Receives the latest list from GetValidAgreementsToAdd; searches inside the modal
            // replace it through SearchAgreementsToAdd.
            content.AddComponentParameter(102, "ValidAgreementsToAdd", _agreements);
            content.AddComponentParameter(103, "PanelClosed", EventCallback.Factory.Create<ICollection<Agreement>>(this, HandleAddAgreementsPanelClosed));
            content.AddComponentParameter(104, "SearchAgreementsToAdd", EventCallback.Factory.Create<string>(this, searchTerm => GetValidAgreementsToAdd(searchTerm)));
            content.AddComponentParameter(105, "IsSettlementsMode", true);
            content.CloseComponent();
        }

        content.CloseElement();
    }

    /// <summary>
    /// The flags are awaited one after another. Blazor may render before these awaits complete, and
    /// until then every flag reads false, so the gated buttons and tiles stay hidden.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _enableAddAndRemoveSettlementAgreements = await FeatureFlagService.IsEnabled(FeatureFlagNames.EnableAddAndRemoveClaimAgreements);
        _categoriesFlag = await FeatureFlagService.IsEnabled(FeatureFlagNames.Categories);
        _showInvoicesFlag = await FeatureFlagService.IsEnabled(FeatureFlagNames.ShowInvoicesOnClaimAgreements);
        _editScheduledAgreementsMessage = Languages.Features.ManageClaim.ManageClaim.EditScheduledSettlementAgreementsMessage;
    }

    /// <summary>
    /// Abbreviates by magnitude, for example 2,500,000 gives "2.5M", 1,500 gives "1.5K" and 999.5
    /// gives "999.50". Negative values and null fall to the last arm, and a null value formats as
    /// an empty string.
    /// </summary>
    private string FormatAgreementValue(decimal? value)
    {
        const decimal million = 1000000;
        const decimal thousand = 1000;

        return value switch
        {
            >= million => $"{value / million:F1}M",
            >= thousand => $"{value / thousand:F1}K",
            _ => $"{value:F2}"
        };
    }

    /// <summary>
    /// Turns the number into a string and passes it to PadWithZeros with a width of 8 and the "D"
    /// format.
    /// </summary>
    private string GetExternalId(int number)
    {
        string paddedNumber = number.ToString().PadWithZeros(8, "D");

        return paddedNumber;
    }

    /// <summary>
    /// Because &amp;&amp; binds tighter than ||, a ProgramLine agreement needs a non-empty
    /// ExternalId to show its id, while an Spa agreement always shows it.
    /// </summary>
    private bool ShowAgreementId(Agreement agreement)
    {
        return agreement.Type == AgreementType.ProgramLine && !string.IsNullOrEmpty(agreement.ExternalId)
               || agreement.Type == AgreementType.Spa;
    }

    /// <summary>
    /// Only sets the flag; the re-render that follows the EventCallback passes true to that tile's
    /// modal.
    /// </summary>
    private void OpenModalPanel(Agreement agreement)
    {
        agreement.ShowModal = true;
    }

    /// <summary>
    /// Single throws when no agreement, or more than one, has the id. The null check only covers
    /// the case where Agreements itself is null.
    /// </summary>
    private void HandlePanelClosed(string agreementId)
    {
        var agreement = Agreements?.Single(a => a.Id == agreementId);
        if (agreement is not null)
        {
            agreement.ShowModal = false;
        }
    }

    /// <summary>
    /// Copies the ERP column values and the selected tax onto the matching agreement before
    /// notifying the parent, so the tile's tax line reflects the new tax on the next render. Single
    /// throws if the id is not found.
    /// </summary>
    private async Task HandleAgreementDetailsUpdated(
        SettlementAgreementDetailsModel detailsModel)
    {
        var agreement = Agreements?.Single(a => a.Id == detailsModel.AgreementId);
        if (agreement is not null)
        {
            agreement.ErpColumnHeaderValues = detailsModel.ErpColumnValues;
            agreement.SelectedTax = detailsModel.SelectedTax;
            await AgreementDetailsUpdated.InvokeAsync(detailsModel);
        }
    }
    
    /// <summary>
    /// Tax is computed on the adjusted value as a percentage. For example, a value of 100 plus an
    /// adjustment of 20 at a rate of 20 gives 120 × 20 / 100 = 24, shown after the currency symbol.
    /// With no tax selected, "--" is put into the localized template instead.
    /// </summary>
    private string GetTaxString(Agreement agreement)
    {
        const decimal percentageDivisor = 100;
        
        string valueWithTax = "--";
        if (agreement.SelectedTax is not null)
        {
            valueWithTax = CurrencySymbol +
                           ((agreement.Value + agreement.AdjustmentValue) * agreement.SelectedTax.Rate / percentageDivisor).FormatValueWithPrecisionTwo();
        }

        return string.Format(Languages.Features.ManageClaim.ManageClaim.Tax_Value ,valueWithTax);
    }

    /// <summary>
    /// Forwards the agreements chosen in the modal to the parent only when a handler is bound, then
    /// clears the open flag so the next render closes the modal.
    /// </summary>
    private void HandleAddAgreementsPanelClosed(ICollection<Agreement> agreements)
    {
        if (AddAgreementsToSettlementToSave.HasDelegate)
        {
            AddAgreementsToSettlementToSave.InvokeAsync(agreements);
        }
        _showAddAgreementModal = false;
    }

    /// <summary>
    /// Only passes the agreement id upward; the parent decides how the Agreements parameter
    /// changes.
    /// </summary>
    private async Task RemoveSettlementAgreement(Agreement settlementAgreement)
    {
        await RemoveAgreementFromSettlementToSave.InvokeAsync(settlementAgreement.Id);
    }

    /// <summary>
    /// Sends the ids already on the settlement so the lookup can leave them out, together with an
    /// optional search term. A null term is used for the initial load from the add tile.
    /// </summary>
    private async Task GetValidAgreementsToAdd(string? searchTerm = null)
    {
        var request = new GetValidAgreementsToAddToSettlementRequest
        {
            AgreementIdsOnSettlement = Agreements.Select(o => o.Id).ToList(),
            SettlementId = SettlementId,
            SearchTerm = searchTerm
        };

        var result = await Mediator.Send(request);

        // The modal is opened whether the lookup succeeds or not; on failure it shows the previous
        // candidate list alongside the error toast.
        _showAddAgreementModal = true;
        if (result.IsSuccess)
        {
            // A success with a null payload becomes an empty list, so the modal always receives a
            // non-null collection.
            _agreements = result.Payload ?? [];
        }
        else
        {
            ToastService.RaiseError(Languages.Features.ManageClaim.ManageClaim.ErrorRetrievingAgreementsToAdd);
        }
    }
}
