/*
 * Renders a preview timeline for generating claims or settlements across one or more agreements.
 * It lists the items that already exist, then the items that would be generated. BuildRenderTree
 * wraps all content in DisplayOnceLoaded and passes LoadingAgreements to it. BuildContent chooses
 * which existing-item section to draw, then adds the prospective section when end dates are
 * supplied. Existing-item cards are buttons that pass the item's URL to the JS function
 * blazorOpen. Prospective cards are coloured by whether their end date plus GracePeriod has
 * already passed. IsSettlementsPreview switches every text and URL segment between settlements and
 * claims.
 */
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Languages.Features.GenerateClaim;
using ClaimsManagement.Shared.Features.Generate.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ClaimsManagement.Client.Features.Generate.Shared.Preview;

[Authorize]
public class PreviewTimelineForMultipleAgreements : ComponentBase
{
    #region Injections =================================================================

    [Inject]
    private IJSRuntime JsRuntime { get; set; }

    [Inject]
    private NavigationManager NavManager { get; set; }
    
    #endregion =========================================================================

    #region Dependency Properties ======================================================

    [CascadingParameter]
    private TenantSettingMapping ActiveTenant { get; set; }

    [Parameter, EditorRequired]
    public ExistingItem[] PreExistingItems { get; set; }

    [Parameter, EditorRequired]
    public Agreement[] Agreements { get; set; }
    
    [Parameter, EditorRequired]
    public int GracePeriod { get; set; }

    [Parameter, EditorRequired]
    public bool LoadingAgreements { get; set; }

    [Parameter, EditorRequired]
    public DateOnly[] ProspectiveEndDates { get; set; }

    [Parameter, EditorRequired]
    public bool AgreementsAlreadyFullyCovered { get; set; }

    [Parameter, EditorRequired]
    public bool AgreementsFullyCoveredByCalendarSelection { get; set; }

    [Parameter, EditorRequired]
    public bool SelectedFrequencyIsOneOff { get; set; }

    [Parameter, EditorRequired]
    public bool IsSettlementsPreview { get; set; }

    [Parameter, EditorRequired]
    public string TenantIdentifier { get; set; }

    #endregion =========================================================================

    #region Properties =================================================================

    /// <summary>
    /// False when Agreements is null, so a missing array counts as "not exactly one agreement".
    /// </summary>
    private bool OnlyOneAgreement => Agreements != null && Agreements.Length == 1;

    private bool ItemsAlreadyExistForAgreements => PreExistingItems != null && PreExistingItems.Any();

    /// <summary>
    /// Generation is blocked only when there are several agreements (or none) and items already
    /// exist for them. A single agreement can always generate, even if items exist.
    /// </summary>
    private bool CanGenerate => OnlyOneAgreement || (!ItemsAlreadyExistForAgreements);

    /// <summary>
    /// With 3 agreements and 1 existing item this is true, which makes CanGenerate false and
    /// suppresses the prospective cards.
    /// </summary>
    private bool ItemsExistForMultipleAgreements => ItemsAlreadyExistForAgreements && Agreements != null && Agreements.Length > 1;

    /// <summary>
    /// Read from the local clock each time it is accessed, so a re-render can change which
    /// prospective cards count as "calculates now".
    /// </summary>
    private DateOnly CurrentDate => DateOnly.FromDateTime(DateTime.Now);

    #endregion =========================================================================

    #region Load Methods ===============================================================

    /// <summary>
    /// The URL segment follows the preview type. For tenant identifier "acme" in a settlements
    /// preview, this builds "/acme/settlement/{id}" and passes it with "_blank".
    /// </summary>
    private async Task RedirectToClaim(Guid id) =>
        await JsRuntime.InvokeVoidAsync("blazorOpen", $"/{TenantIdentifier}/{(IsSettlementsPreview ? "settlement" : "claim")}/{id}", "_blank");

    private string GetCurrencySymbol(ExistingItem item)
    {
        // Falls back from the item's own symbol to the tenant default, then to an empty string, so
        // the value text never receives null.
        return item.CurrencySymbol ?? ActiveTenant?.DefaultCurrency?.Symbol ?? string.Empty;
    }

    private const string DateFormat = "MMMM dd, yyyy";

    #endregion =========================================================================

    #region Render Methods =============================================================

    private const string CardClass = "rounded-lg p-4 mb-2 3xl:w-10/12 w-11/12 relative border border-solid border-steel-20 grid grid-cols-[2fr_1fr] gap-x-4 gap-y-1";

    private const string SpacerMarkup = "<div class=\"w-auto 3xl:w-10/12 w-11/12 flex items-center justify-center h-12 mb-2\"><div class=\"h-full w-1 bg-steel-10 pointer-events-none\"></div></div>";

    /// <summary>
    /// Sequence numbers in each Build method are fixed literals per call site, so Blazor can diff
    /// repeated renders of the same structure.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DisplayOnceLoaded>(0);
        builder.AddComponentParameter(1, "LoadingWhile", LoadingAgreements);
        // BuildContent is passed as ChildContent, so none of the timeline is built directly by
        // this component's own tree.
        builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildContent);
        builder.CloseComponent();
    }

    private void BuildContent(RenderTreeBuilder builder)
    {
        // Branch order matters: the multiple-agreement case is tested first. With several
        // agreements and no existing items, no message is shown here at all.
        if (ItemsExistForMultipleAgreements)
        {
            BuildExistingItemsForMultipleAgreements(builder);
        }
        else if (ItemsAlreadyExistForAgreements && OnlyOneAgreement)
        {
            BuildExistingItemsForSingleAgreement(builder);
        }
        else if (OnlyOneAgreement)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mb-4");
            builder.OpenElement(2, "p");
            builder.AddAttribute(3, "id", "no-existing-items-message");
            builder.AddContent(4, IsSettlementsPreview ? PreviewTimeline.NoExistingSettlements : PreviewTimeline.NoExistingClaims);
            builder.CloseElement();
            builder.CloseElement();
        }

        // A null array skips the prospective section entirely. An empty array still enters it and
        // can show a "nothing will be generated" message.
        if (ProspectiveEndDates != null)
        {
            BuildProspectiveItems(builder);
        }
    }

    private void BuildExistingItemsForMultipleAgreements(RenderTreeBuilder builder)
    {
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "mb-8");
        BuildInfoMessage(builder, "mb-4 3xl:w-10/12 w-11/12", "error",
            IsSettlementsPreview ? PreviewTimeline.ExistingSettlementsHelpTextForMultipleAgreements : PreviewTimeline.ExistingClaimsHelpTextForMultipleAgreements);

        // Every existing item is listed, untruncated, with its agreement name as the detail line
        // on a grey background.
        foreach (var item in PreExistingItems)
        {
            BuildExistingItemCard(builder, item, "bg-steel-10", item.AgreementName, "leading-[1.2rem] truncate text-left fs-exclude");
        }

        builder.CloseElement();
    }

    private void BuildExistingItemsForSingleAgreement(RenderTreeBuilder builder)
    {
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "mb-8");
        builder.OpenElement(22, "p");
        builder.AddAttribute(23, "class", "mb-2");
        builder.AddContent(24, IsSettlementsPreview ? PreviewTimeline.ExistingSettlementsHelpText : PreviewTimeline.ExistingClaimsHelpText);
        builder.CloseElement();

        // Four or fewer items are all shown. With five or more, the first three are shown, then a
        // spacer, then the last. For 6 items that gives cards 1, 2, 3, spacer, 6.
        var shownCount = PreExistingItems.Length <= 4 ? PreExistingItems.Length : 3;
        foreach (var item in PreExistingItems.Take(shownCount))
        {
            // The detail line is the item's 1-based position in PreExistingItems, found by Id
            // rather than by loop index.
            BuildExistingItemCard(builder, item, "bg-white", ItemNumberText(ExistingItemPosition(item)), "leading-[1.2rem] truncate text-left");
        }

        if (PreExistingItems.Length > 4)
        {
            builder.AddMarkupContent(25, SpacerMarkup);
            var lastItem = PreExistingItems.Last();
            BuildExistingItemCard(builder, lastItem, "bg-white", ItemNumberText(ExistingItemPosition(lastItem)), "leading-[1.2rem] truncate text-left");
        }

        builder.CloseElement();
    }

    private void BuildProspectiveItems(RenderTreeBuilder builder)
    {
        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "mb-8");

        // Full coverage wins over every other state, unless items exist for multiple agreements.
        // In that case CanGenerate is false and the whole section stays empty apart from its
        // wrapper.
        if (AgreementsAlreadyFullyCovered && !ItemsExistForMultipleAgreements)
        {
            BuildInfoMessage(builder, "mb-2 3xl:w-10/12 w-11/12", "info",
                IsSettlementsPreview ? PreviewTimeline.AllSettlementsGenerated : PreviewTimeline.AllClaimsGenerated);
        }
        else if (!ProspectiveEndDates.Any() && !SelectedFrequencyIsOneOff && CanGenerate)
        {
            // Reached only when coverage is incomplete, there are no end dates, the frequency is
            // not one-off, and generation is allowed. A one-off selection with no end dates falls
            // through to the count message instead.
            BuildInfoMessage(builder, "mb-2 3xl:w-10/12 w-11/12", "info",
                IsSettlementsPreview ? PreviewTimeline.NoSettlementsWillBeGeneratedWithSelectedCritieria : PreviewTimeline.NoClaimsWillBeGeneratedWithSelectedCritieria);
        }
        else if (CanGenerate)
        {
            // The warning sits above the count and cards; it does not replace them.
            if (!AgreementsFullyCoveredByCalendarSelection)
            {
                BuildInfoMessage(builder, "mb-2 3xl:w-10/12 w-11/12", "warning",
                    IsSettlementsPreview ? PreviewTimeline.SelectedAgreementsAreNotFullyCoveredSettlementsMessage : PreviewTimeline.SelectedAgreementsAreNotFullyCoveredMessage);
            }

            builder.OpenElement(32, "p");
            builder.AddAttribute(33, "class", "mb-2");
            // A one-off frequency always reports a count of 1, whatever the length of
            // ProspectiveEndDates.
            builder.AddContent(34, string.Format(
                IsSettlementsPreview ? PreviewTimeline.Generate_SettlementCount_Settlements : PreviewTimeline.Generate_ClaimCount_Claims,
                SelectedFrequencyIsOneOff ? 1 : ProspectiveEndDates.Length));
            builder.CloseElement();

            // Uses the same truncation as the single-agreement existing list: at most four cards,
            // or the first three plus the last.
            var shownCount = ProspectiveEndDates.Length <= 4 ? ProspectiveEndDates.Length : 3;
            for (var index = 0; index < shownCount; index++)
            {
                // Numbering continues after the existing items. With 2 existing items, the first
                // prospective card is number 3.
                BuildProspectiveCard(builder, ProspectiveEndDates[index], PreExistingItems.Length + index + 1);
            }

            if (ProspectiveEndDates.Length > 4)
            {
                builder.AddMarkupContent(35, SpacerMarkup);
                // The last card's number is the grand total. With 2 existing items and 7 end
                // dates, the cards read 3, 4, 5, spacer, 9.
                BuildProspectiveCard(builder, ProspectiveEndDates.Last(), ProspectiveEndDates.Length + PreExistingItems.Length);
            }
        }

        builder.CloseElement();
    }

    private void BuildInfoMessage(RenderTreeBuilder builder, string wrapperClass, string status, string message)
    {
        // Sequence numbers here repeat on every call. This works because each call emits an
        // identical element structure.
        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "class", wrapperClass);
        builder.OpenElement(42, "eds-info-message");
        builder.AddAttribute(43, "status", status);
        builder.AddAttribute(44, "display", "block");
        builder.AddAttribute(45, "message", message);
        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildExistingItemCard(RenderTreeBuilder builder, ExistingItem item, string background, string detail, string detailClass)
    {
        // Dates are formatted with DateFormat, giving the full month name, a two-digit day and a
        // four-digit year.
        var endsOn = string.Format(PreviewTimeline.EndsOn_Date, item.EndDate.ToString(DateFormat));

        builder.OpenElement(50, "button");
        // The lambda captures this card's item, so each button opens its own claim or settlement.
        builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RedirectToClaim(item.Id)));
        builder.AddAttribute(52, "class", $"{CardClass} hover:cursor-pointer {background}");

        builder.OpenElement(53, "p");
        builder.AddAttribute(54, "class", "text-black font-bold text-md_sm leading-[1.2rem] truncate text-left fs-exclude");
        // The title repeats the text so truncated names stay readable on hover.
        builder.AddAttribute(55, "title", item.Name);
        builder.AddContent(56, item.Name);
        builder.CloseElement();

        builder.OpenElement(57, "p");
        builder.AddAttribute(58, "class", "text-black leading-[1.2rem] flex justify-end text-right");
        builder.AddAttribute(59, "title", endsOn);
        builder.AddContent(60, endsOn);
        builder.CloseElement();

        builder.OpenElement(61, "p");
        builder.AddAttribute(62, "class", detailClass);
        builder.AddAttribute(63, "title", detail);
        builder.AddContent(64, detail);
        builder.CloseElement();

        builder.OpenElement(65, "p");
        builder.AddAttribute(66, "class", "leading-[1.2rem] flex justify-end");
        builder.AddAttribute(67, "title");
        // A null Value is displayed as zero because of GetValueOrDefault.
        builder.AddContent(68, string.Format(PreviewTimeline.Value_Currency_Number, GetCurrencySymbol(item), item.Value.GetValueOrDefault()));
        builder.CloseElement();

        builder.CloseElement();
    }

    private void BuildProspectiveCard(RenderTreeBuilder builder, DateOnly endDate, int number)
    {
        // The scheduled date is the end date shifted by GracePeriod days. An end date ten days ago
        // with a GracePeriod of 5 is scheduled five days ago, so the card is green and shows
        // "calculates now". A future scheduled date gives a blue card that shows that date.
        var scheduledDate = endDate.AddDays(GracePeriod);
        var calculatesNow = scheduledDate <= CurrentDate;
        var itemNumber = ItemNumberText(number);
        var endsOn = string.Format(PreviewTimeline.EndsOn_Date, endDate.ToString(DateFormat));

        builder.OpenElement(70, "div");
        builder.AddAttribute(71, "class", $"{CardClass} {(calculatesNow ? "bg-green-10" : "bg-blue-10")}");

        builder.OpenElement(72, "p");
        builder.AddAttribute(73, "class", "text-black font-bold text-md_sm leading-[1.2rem] truncate text-left");
        builder.AddAttribute(74, "title", itemNumber);
        builder.AddContent(75, itemNumber);
        builder.CloseElement();

        builder.OpenElement(76, "p");
        builder.AddAttribute(77, "class", "text-black leading-[1.2rem] flex justify-end text-right");
        builder.AddAttribute(78, "title", endsOn);
        builder.AddContent(79, endsOn);
        builder.CloseElement();

        builder.OpenElement(80, "p");
        builder.AddAttribute(81, "class", "leading-[1.2rem] flex justify-end col-start-2 text-right");
        builder.AddContent(82, calculatesNow
            ? PreviewTimeline.CalculatesNow
            : string.Format(PreviewTimeline.ScheduledFor_Date, scheduledDate.ToString(DateFormat)));
        builder.CloseElement();

        builder.CloseElement();
    }

    private int ExistingItemPosition(ExistingItem item) =>
        Array.FindIndex(PreExistingItems, c => c.Id == item.Id) + 1;

    /// <summary>
    /// Produces the label text for a card number, choosing the settlement or claim wording.
    /// </summary>
    private string ItemNumberText(int number) =>
        string.Format(IsSettlementsPreview ? PreviewTimeline.Settlement_Number : PreviewTimeline.Claim_Number, number);

    #endregion =========================================================================
}
