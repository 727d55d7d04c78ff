/*
 * Renders the read-only details view of a claim or settlement by writing Blazor render frames
 * directly. The view has a header with partner and dates, a summary tile with the pre-tax value,
 * tax and status, an optional payment tile, the agreements table and the files panel.
 * BuildRenderTree calls the Build helpers in a fixed order, and each helper writes frames with its
 * own sequence numbers. The tax total is kept in a field. OnParametersSet fills it before
 * rendering, and the agreement and adjustment callbacks refresh it after changing items of
 * Claim.Agreements, so the displayed totals follow edits made in the child agreements table.
 */
using System.Globalization;
using System.Linq.Expressions;
using ClaimsManagement.Client.Features.Manage.Shared.Files;
using ClaimsManagement.Client.Helpers;
using ClaimsManagement.Client.Infrastructure.FeatureFlags;
using static ClaimsManagement.Shared.Features.Layout.TenantSelection.GetUserTenantsRequest;
using ClaimsManagement.Shared.Features.Manage.ManageClaim.ClaimAgreementDetails;
using ClaimsManagement.Shared.Features.Manage.Shared;
using ClaimsManagement.Shared.Features.Permissions;
using ClaimsManagement.Shared.Features.Shared;
using Enable.Design.Tooltips;
using Enable.EnumDisplayName;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using ClaimStatus = ClaimsManagement.Shared.Features.Shared.ClaimStatus;
using PaymentStatus = ClaimsManagement.Shared.Features.Shared.PaymentStatus;
using InformationPill = ClaimsManagement.Client.Features.Shared.InformationPill;
using GeneralResources = ClaimsManagement.Languages.General.General;
using ManageClaimResources = ClaimsManagement.Languages.Features.ManageClaim.ManageClaim;

namespace ClaimsManagement.Client.Features.Manage.ManageClaim;

[Authorize]
public class ClaimDetails : ComponentBase
{
    /// <summary>
    /// Used for the start, end and generation dates. These are formatted with
    /// CultureInfo.CurrentCulture, so month abbreviations follow the current culture.
    /// </summary>
    private const string DateFormat = "MMM d, yyyy";
    /// <summary>
    /// Pre-tax totals at or above this amount get the smaller font class. For example, 9999.99
    /// keeps text-[2.5rem], while 10000 switches to text-[2rem].
    /// </summary>
    private const decimal LargeValueThreshold = 10000;

    /// <summary>
    /// Sum of per-agreement tax, each rounded on its own. It is refreshed in OnParametersSet and in
    /// both agreement callbacks, and read during render and by TotalCombinedValue. It is always
    /// derived from Claim.Agreements.
    /// </summary>
    private decimal _totalTaxValue;
    
    /// <summary>
    /// Only forwarded to the files panel as its deleted flag.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public bool IsDeletedClaim { get; set; }

    /// <summary>
    /// Defaults to an empty model until the parent supplies one. Every Build method and the tax
    /// total read from it.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public ClaimOrSettlementModel Claim { get; set; } = new();

    [Parameter]
    [EditorRequired]
    public bool EnableConfigurableErpColumnsFunctionality { get; set; }

    [Parameter]
    [EditorRequired]
    public bool IsAgreementDetailsEditable { get; set; }

    [Parameter]
    [EditorRequired]
    public bool IsEditingClaim { get; set; }

    /// <summary>
    /// Switches the value label and adjustment tooltip between settle and claim wording, and is
    /// forwarded to the agreements table.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public bool ShowSettlementsInsteadOfClaims { get; set; }

    [Parameter]
    [EditorRequired]
    public PermissionType UserPermissionType { get; set; }

    [Parameter]
    [EditorRequired]
    public TenantDetails TenantDetails { get; set; }

    [Parameter]
    [EditorRequired]
    public DefaultCurrency TenantCurrency { get; set; }

    [Parameter]
    [EditorRequired]
    public EventCallback<string> ClaimAgreementIdToRemove { get; set; }

    [Parameter]
    [EditorRequired]
    public EventCallback<ICollection<Agreement>> AddAgreementsToClaimToSave { get; set; }
    
    /// <summary>
    /// Optional override for the agreements table; when it is null, the table shows
    /// Claim.Agreements. Tax and pre-tax totals are computed from Claim.Agreements either way.
    /// </summary>
    [Parameter]
    public ICollection<Agreement> ClaimAgreements { get; set; }

    [Inject]
    private IFeatureFlagService FeatureFlagService { get; set; }
    
    /// <summary>
    /// Falls back from the claim's own symbol to the tenant currency's symbol, then to the pound
    /// sign when both are null.
    /// </summary>
    private string CurrencySymbol => Claim.CurrencySymbol ?? TenantCurrency?.Symbol ?? "£";

    /// <summary>
    /// Null whenever Claim.Value is null, because lifted decimal addition yields null. For example,
    /// Value 1000 with adjustments 50 and -20 gives 1030.
    /// </summary>
    private decimal? TotalPreTaxValue => Claim.Value + Claim.Agreements.Sum(a => a.AdjustmentValue);

    /// <summary>
    /// Adds the cached tax to the pre-tax total, and is null whenever TotalPreTaxValue is null.
    /// With 1030 pre-tax and 36 tax this gives 1066.
    /// </summary>
    private decimal? TotalCombinedValue => _totalTaxValue + TotalPreTaxValue;

    /// <summary>
    /// Sequence numbers passed to the builder are fixed literals, unique across all helpers and
    /// increasing in the order frames are emitted. This lets render diffing match frames between
    /// renders, and reusing or reordering them breaks that matching. Each Open call must be closed
    /// in reverse order before a sibling is written.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex flex-row flex-wrap mb-7 max-w-3xl");
        BuildClaimHeader(builder);
        builder.AddMarkupContent(51, " ");
        builder.OpenElement(52, "section");
        builder.AddAttribute(53, "class", "summary-tile-container");
        BuildSummaryTile(builder);

        // The payment tile appears only when a payments collection exists. An empty collection
        // still shows a tile, with a zero sum.
        if (Claim.Payments != null)
        {
            BuildPaymentTile(builder);
        }

        // Closes the section and then the outer wrapper div, so the agreements and files that
        // follow are rendered after the wrapper rather than inside it.
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(144, " ");
        BuildAgreements(builder);
        builder.AddMarkupContent(163, " ");
        BuildFiles(builder);
    }

    private void BuildClaimHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "flex-grow mr-16");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "eds-form-group mb-4");
        builder.AddAttribute(6, "disable");
        builder.OpenElement(7, "label");
        builder.AddAttribute(8, "class", "block eds-input__label");
        builder.AddAttribute(9, "for", "partner-name");
        builder.AddContent(10, GeneralResources.Partner);
        builder.CloseElement();
        builder.AddMarkupContent(11, " ");
        // Read-only InputText bound through Value, ValueChanged and ValueExpression. The
        // expression names Claim.TradingPartnerName as the bound field, and any value written back
        // goes straight into the claim model.
        builder.OpenComponent<InputText>(12);
        builder.AddComponentParameter(13, "class", "eds-input eds-read-only truncate inline-block fs-exclude");
        builder.AddComponentParameter(14, "id", "partner-name");
        builder.AddComponentParameter(15, "readonly", true);
        builder.AddComponentParameter(16, "tabindex", "-1");
        builder.AddComponentParameter(17, "DisplayName", GeneralResources.Partner);
        builder.AddComponentParameter(18, "Value", Claim.TradingPartnerName);
        builder.AddComponentParameter(19, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { Claim.TradingPartnerName = value; }));
        builder.AddComponentParameter(20, "ValueExpression", (Expression<Func<string>>)(() => Claim.TradingPartnerName));
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(21, " ");
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "flex flex-wrap");

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "eds-form-group w-28 mb-4 mr-8");
        builder.OpenElement(26, "label");
        builder.AddAttribute(27, "class", "block eds-input__label");
        builder.AddAttribute(28, "for", "start-date");
        builder.AddContent(29, GeneralResources.StartDate);
        builder.CloseElement();
        builder.AddMarkupContent(30, " ");
        builder.OpenElement(31, "span");
        builder.AddAttribute(32, "class", "eds-input eds-read-only p-0 mt-2");
        builder.AddAttribute(33, "id", "start-date");
        builder.AddAttribute(34, "tabindex", "-1");
        builder.AddAttribute(35, "readonly");
        builder.AddContent(36, Claim.StartDate.ToString(DateFormat, CultureInfo.CurrentCulture));
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(37, " ");
        builder.OpenElement(38, "div");
        builder.AddAttribute(39, "class", "eds-form-group w-28 mb-4");
        builder.OpenElement(40, "label");
        builder.AddAttribute(41, "class", "block eds-input__label");
        builder.AddAttribute(42, "for", "end-date");
        builder.AddContent(43, GeneralResources.EndDate);
        builder.CloseElement();
        builder.AddMarkupContent(44, " ");
        builder.OpenElement(45, "span");
        builder.AddAttribute(46, "class", "eds-input eds-read-only p-0 mt-2");
        builder.AddAttribute(47, "id", "end-date");
        builder.AddAttribute(48, "tabindex", "-1");
        builder.AddAttribute(49, "readonly");
        builder.AddContent(50, Claim.EndDate.ToString(DateFormat, CultureInfo.CurrentCulture));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildSummaryTile(RenderTreeBuilder builder)
    {
        builder.OpenElement(54, "div");
        builder.AddAttribute(55, "id", "summary-tile");
        builder.AddAttribute(56, "class", "eds-headline-tile eds-tile w-60 mr-4 mt-4 h-38 summary-tile-box");
        builder.OpenElement(57, "div");
        builder.AddAttribute(58, "class", "block mb-4 relative z-10");

        // Scheduled claims show the generation date in place of the value, tax and status block.
        if (Claim.Status == ClaimStatus.Scheduled)
        {
            var generationDate = Claim.GenerationDate.ToString(DateFormat, CultureInfo.CurrentCulture);

            builder.OpenElement(59, "label");
            builder.AddAttribute(60, "class", "block mb-2");
            builder.AddAttribute(61, "for", "scheduled-for");
            builder.AddContent(62, ManageClaimResources.ScheduledFor);
            builder.CloseElement();
            builder.AddMarkupContent(63, " ");
            builder.OpenElement(64, "span");
            builder.AddAttribute(65, "class", "mt-2 text-black text-[2rem] font-light");
            builder.AddAttribute(66, "title", generationDate);
            builder.AddAttribute(67, "id", "scheduled-for");
            builder.AddContent(68, generationDate);
            builder.CloseElement();
        }
        else
        {
            BuildValueSummary(builder);
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildValueSummary(RenderTreeBuilder builder)
    {
        builder.OpenElement(69, "div");
        builder.AddAttribute(70, "class", "flex flex-row");
        builder.OpenElement(71, "label");
        builder.AddAttribute(72, "class", "block mb-2");
        builder.AddAttribute(73, "for", "value");
        builder.AddContent(74, ShowSettlementsInsteadOfClaims ? ManageClaimResources.ValueToSettle : ManageClaimResources.ValueToClaim);
        builder.CloseElement();

        // The tooltip appears only when at least one agreement carries a non-zero adjustment. Its
        // text quotes the unadjusted Claim.Value, while the large figure below shows the adjusted
        // total.
        if (Claim.Agreements.Any(a => a.AdjustmentValue != 0))
        {
            var adjustmentMessage = ShowSettlementsInsteadOfClaims
                ? ManageClaimResources.SettlementAdjustmentToolTipMessage
                : ManageClaimResources.ClaimAdjustmentToolTipMessage;

            builder.OpenComponent<Tooltip>(75);
            builder.AddComponentParameter(76, "class", "fs-exclude");
            builder.AddComponentParameter(77, "HelpText", string.Format(adjustmentMessage, CurrencySymbol, FormatValueHelper.FormatValue(Claim.Value)));
            builder.CloseComponent();
        }

        builder.CloseElement();

        // A null Claim.Value is shown as the currency symbol followed by dashes, titled as
        // calculating. The tax and total lines further down are also left out in that case.
        if (Claim.Value.HasValue)
        {
            // Reached only when Claim.Value has a value, so TotalPreTaxValue is non-null here and
            // the threshold comparison is meaningful.
            var valueSizeClass = TotalPreTaxValue >= LargeValueThreshold ? "text-[2rem]" : "text-[2.5rem]";

            builder.OpenElement(78, "span");
            builder.AddAttribute(79, "class", "text-black " + valueSizeClass + " leading-10 font-light fs-exclude");
            builder.AddAttribute(80, "id", "value");
            builder.AddContent(81, CurrencySymbol);
            builder.AddContent(82, FormatValueHelper.FormatValueWithPrecisionTwo(TotalPreTaxValue));
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(83, "span");
            builder.AddAttribute(84, "title", ManageClaimResources.Calculating);
            builder.AddAttribute(85, "class", "text-black text-[2.5rem] leading-10 font-light");
            builder.AddContent(86, CurrencySymbol);
            builder.AddContent(87, "--");
            builder.CloseElement();
        }

        builder.OpenElement(88, "div");
        builder.AddAttribute(89, "class", "w-full overflow-hidden flex flex-row relative h-12");

        // Tax and total are formatted to two places. The tax figure comes from the cached field
        // and is not recomputed during render.
        if (Claim.Value.HasValue)
        {
            builder.OpenElement(90, "div");
            builder.AddAttribute(91, "id", "tax-info");
            builder.AddAttribute(92, "class", "mt-2 text-container shrink-0");
            builder.OpenElement(93, "span");
            builder.AddAttribute(94, "class", "mb-1 fs-exclude");
            builder.AddAttribute(95, "id", "claim-tax");
            builder.AddContent(96, string.Format(ManageClaimResources.Tax_Value, CurrencySymbol + FormatValueHelper.FormatValueWithPrecisionTwo(_totalTaxValue)));
            builder.CloseElement();
            builder.AddMarkupContent(97, " ");
            builder.OpenElement(98, "span");
            builder.AddAttribute(99, "class", "fs-exclude");
            builder.AddAttribute(100, "id", "claim-total");
            builder.AddContent(101, string.Format(ManageClaimResources.TotalPlusTax, CurrencySymbol + FormatValueHelper.FormatValueWithPrecisionTwo(TotalCombinedValue)));
            builder.CloseElement();
            builder.CloseElement();
        }

        // The status display name is written both as the pill's visible text and as the
        // data-status attribute of its dot.
        var statusName = Claim.Status.GetDisplayName();

        builder.OpenElement(102, "div");
        builder.AddAttribute(103, "class", "shrink-0");
        builder.OpenElement(104, "div");
        builder.AddAttribute(105, "class", "storybook-pills mt-3");
        builder.OpenElement(106, "span");
        builder.AddAttribute(107, "class", "eds-pill inline-block text-black relative pill-transition");
        builder.OpenElement(108, "span");
        builder.AddAttribute(109, "data-status", statusName);
        builder.AddAttribute(110, "class", "eds-dot eds-dot--claim-status inline-block border-2");
        builder.CloseElement();
        builder.AddMarkupContent(111, " ");
        builder.AddContent(112, statusName);
        builder.CloseElement();
        builder.CloseElement();
        // Hidden element that puts a fixed set of background and border colour class names into
        // the markup without displaying anything.
        builder.AddMarkupContent(113, "<span hidden class=\"bg-lime-10 border-lime-60 bg-blue-10 border-blue-70 bg-steel-10 border-steel-60 bg-orange-10 border-orange-40\n                                bg-teal-10 border-teal-70 bg-purple-10 border-purple-70\"></span>");
        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildPaymentTile(RenderTreeBuilder builder)
    {
        // The pill always shows the Allocated status name, whatever the individual payments hold.
        var paidStatusName = PaymentStatus.Allocated.GetDisplayName();

        builder.OpenElement(114, "div");
        builder.AddAttribute(115, "id", "payment-tile");
        builder.AddAttribute(116, "class", "eds-headline-tile eds-tile w-60 mr-4 mt-4 h-38 summary-tile-box");
        builder.OpenElement(117, "div");
        builder.AddAttribute(118, "class", "block mb-4 relative z-10");

        builder.OpenElement(119, "div");
        builder.AddAttribute(120, "class", "flex flex-row");
        builder.OpenElement(121, "label");
        builder.AddAttribute(122, "class", "block mb-2");
        builder.AddAttribute(123, "for", "value");
        builder.AddContent(124, ManageClaimResources.PaymentAllocation);
        builder.CloseElement();
        builder.AddMarkupContent(125, " ");
        builder.OpenComponent<Tooltip>(126);
        builder.AddComponentParameter(127, "HelpText", ManageClaimResources.PaymentAllocationTooltip);
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(128, " ");
        builder.OpenElement(129, "span");
        builder.AddAttribute(130, "class", "text-black text-[2.5rem] font-light fs-exclude");
        builder.AddAttribute(131, "id", "value");
        builder.AddContent(132, CurrencySymbol);
        // Sums every payment's value and formats it with FormatValue, not the two-place formatter
        // used for the claim value.
        builder.AddContent(133, FormatValueHelper.FormatValue(Claim.Payments.Sum(p => p.Value)));
        builder.CloseElement();

        builder.AddMarkupContent(134, " ");
        builder.OpenElement(135, "div");
        builder.AddAttribute(136, "class", "w-full overflow-hidden flex flex-row relative h-12 mt-3 text-black");
        builder.OpenComponent<InformationPill>(137);
        builder.AddComponentParameter(138, "Text", paidStatusName);
        builder.AddComponentParameter(139, "TextSingular", paidStatusName);
        builder.AddComponentParameter(140, "NumberBackgroundColourClass", "bg-green-10 border border-green-40");
        builder.AddComponentParameter(141, "PillBackgroundColourClass", "bg-green-10 border border-green-40");
        builder.AddComponentParameter(142, "UseWhiteText", false);
        builder.AddComponentParameter(143, "TextSize", "text-sm");
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildAgreements(RenderTreeBuilder builder)
    {
        builder.OpenElement(145, "div");
        builder.AddAttribute(146, "class", "pb-4");
        builder.OpenComponent<ClaimAgreements>(147);
        // Passes ClaimAgreements when supplied, otherwise Claim.Agreements. Detail and adjustment
        // edits come back through the two handlers below. Removals and additions are handed
        // straight to the parent's callbacks.
        builder.AddComponentParameter(148, "Agreements", ClaimAgreements ?? Claim.Agreements);
        builder.AddComponentParameter(149, "EnableConfigurableErpColumnsFunctionality", EnableConfigurableErpColumnsFunctionality);
        builder.AddComponentParameter(150, "IsAgreementDetailsEditable", IsAgreementDetailsEditable);
        builder.AddComponentParameter(151, "ClaimId", Claim.Id);
        builder.AddComponentParameter(152, "TenantDetails", TenantDetails);
        builder.AddComponentParameter(153, "CurrencySymbol", CurrencySymbol);
        builder.AddComponentParameter(154, "AgreementDetailsUpdated", EventCallback.Factory.Create<ClaimAgreementDetailsModel>(this, HandleAgreementDetailsUpdated));
        // Adjustment edits arrive as an agreement id and value pair and are unpacked into
        // HandleAdjustmentDetailsUpdated.
        builder.AddComponentParameter(155, "AdjustmentDetailsUpdated", EventCallback.Factory.Create<(string AgreementId, decimal AdjustmentValue)>(this, args => HandleAdjustmentDetailsUpdated(args.AgreementId, args.AdjustmentValue)));
        builder.AddComponentParameter(156, "TradingPartnerId", Claim.TradingPartnerId);
        builder.AddComponentParameter(157, "IsEditingClaim", IsEditingClaim);
        builder.AddComponentParameter(158, "RemoveAgreementFromClaimToSave", ClaimAgreementIdToRemove);
        builder.AddComponentParameter(159, "AddAgreementsToClaimToSave", AddAgreementsToClaimToSave);
        builder.AddComponentParameter(160, "ShowSettlementsInsteadOfClaims", ShowSettlementsInsteadOfClaims);
        builder.AddComponentParameter(161, "ClaimStatus", Claim.Status);
        builder.AddComponentParameter(162, "UserPermissionType", UserPermissionType);
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void BuildFiles(RenderTreeBuilder builder)
    {
        // Ids are passed as nullable Guids. Settlements mode is always passed as false here,
        // regardless of ShowSettlementsInsteadOfClaims.
        builder.OpenComponent<ClaimOrSettlementFiles>(164);
        builder.AddComponentParameter(165, "TradingPartnerId", (Guid?)Claim.TradingPartnerId);
        builder.AddComponentParameter(166, "ClaimId", (Guid?)Claim.Id);
        builder.AddComponentParameter(167, "Files", Claim.Files);
        builder.AddComponentParameter(168, "IsDeletedClaimOrSettlement", IsDeletedClaim);
        builder.AddComponentParameter(169, "Attachments", Claim.Attachments);
        builder.AddComponentParameter(170, "UserPermissionType", UserPermissionType);
        builder.AddComponentParameter(171, "IsSettlementsMode", false);
        builder.CloseComponent();
    }

    /// <summary>
    /// Runs whenever parameters are set, before the render that follows, so the tax total reflects
    /// the latest Claim. ToArray takes a snapshot of the agreements before summing.
    /// </summary>
    protected override void OnParametersSet()
    {
        _totalTaxValue = GetSumOfTaxFromAgreements(Claim.Agreements.ToArray());
    }

    /// <summary>
    /// Charges the selected percentage rate on value plus adjustment and rounds to two places using
    /// decimal Math.Round's default round-half-to-even. For example, value 200, adjustment -20 and
    /// rate 20 give 180 × 20 / 100 = 36.00, and a raw 0.125 would become 0.12. A null Value counts
    /// as zero, and a missing tax gives 0.
    /// </summary>
    private decimal GetTaxValue(Agreement agreement)
    {
        if (agreement.SelectedTax == null)
        {
            return 0;
        }
        
        var agreementTax = agreement.SelectedTax.Rate;

        return Math.Round((agreement.Value.GetValueOrDefault() + agreement.AdjustmentValue) * agreementTax / 100, 2);
    }

    /// <summary>
    /// Resets the field to zero and accumulates into it, so the field already holds the result
    /// before callers assign the return value to it again. Agreements without a selected tax are
    /// skipped, and an empty array yields 0.
    /// </summary>
    private decimal GetSumOfTaxFromAgreements(Agreement[] agreements)
    {
        _totalTaxValue = 0;

        var taxedAgreements = agreements.Where(a => a.SelectedTax != null);
        
        foreach (var agreement in taxedAgreements)
        {
            _totalTaxValue += GetTaxValue(agreement);
        }

        return _totalTaxValue;
    }
    
    /// <summary>
    /// Looks up the agreement by Id, and an unknown Id is ignored with no change. Otherwise the ERP
    /// column values and tax selection are replaced and the tax total is recomputed. Because the
    /// callback was created with this component as receiver, Blazor re-renders it after the handler
    /// returns.
    /// </summary>
    private void HandleAgreementDetailsUpdated(ClaimAgreementDetailsModel detailsModel)
    {
        var agreementToChange = Claim.Agreements.Find(a => a.Id == detailsModel.AgreementId);

        if (agreementToChange == null) return;

        agreementToChange.ErpColumnHeaderValues = detailsModel.ErpColumnValues;
        agreementToChange.SelectedTax = detailsModel.SelectedTax;
        _totalTaxValue = GetSumOfTaxFromAgreements(Claim.Agreements.ToArray());
    }
    
    /// <summary>
    /// Uses the same lookup as above. A new adjustment changes the pre-tax total, computed on read,
    /// and also the tax, recomputed here, because tax is charged on value plus adjustment.
    /// </summary>
    private void HandleAdjustmentDetailsUpdated(string agreementID, decimal adjustmentValue)
    {
        var agreementToChange = Claim.Agreements.Find(a => a.Id == agreementID);

        if (agreementToChange == null) return;

        agreementToChange.AdjustmentValue = adjustmentValue;
        _totalTaxValue = GetSumOfTaxFromAgreements(Claim.Agreements.ToArray());
    }
}
