/*
 * Renders the settlements home dashboard by hand-building a Blazor render tree, with no Razor
 * markup. The tree holds an activity tile, two carousels, and headline tiles whose values come
 * from `HomeData` and whose links open listings filtered by status and currency. A
 * generate-settlements button is emitted twice, each copy shown at different breakpoints and
 * wrapped in a write-permissions view. Every helper opens its own region, so each can number its
 * frames from 0. The parent must supply `ActiveTenant` before rendering, because link building
 * reads `TenantIdentifier` without a null check.
 */
using ClaimsManagement.Client.Features.Home.Shared.Activity;
using ClaimsManagement.Client.Features.Home.Shared.Carousel;
using ClaimsManagement.Client.Features.Home.Shared.Extensions;
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Client.Features.Shared.PermissionsView;
using ClaimsManagement.Client.Features.Shared.Tiles;
using ClaimsManagement.Client.Helpers;
using ClaimsManagement.Shared.Features.Home.Shared;
using ClaimsManagement.Shared.Features.Permissions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ClaimsManagement.Languages.Features.Home;
using ClaimsManagement.Languages.General;

namespace ClaimsManagement.Client.Features.Home.Settlements;

using HomePage = ClaimsManagement.Languages.Features.Home.HomePage;

[Authorize]
public class SettlementsHomePage : ComponentBase
{
    private const string GenerateSettlementIcon =
        "<div class=\"3xl:w-16 3xl:h-16 md:w-12 md:h-12\"><svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"1.5\" stroke=\"currentColor\" class=\"3xl:w-16 3xl:h-16 md:w-12 md:h-12 text-white group-hover:text-green-50 group-focus:text-green-50\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M6.75 3v2.25M17.25 3v2.25M3 18.75V7.5a2.25 2.25 0 012.25-2.25h13.5A2.25 2.25 0 0121 7.5v11.25m-18 0A2.25 2.25 0 005.25 21h13.5A2.25 2.25 0 0021 18.75m-18 0v-7.5A2.25 2.25 0 015.25 9h13.5A2.25 2.25 0 0121 11.25v7.5m-9-6h.008v.008H12v-.008zM12 15h.008v.008H12V15zm0 2.25h.008v.008H12v-.008zM9.75 15h.008v.008H9.75V15zm0 2.25h.008v.008H9.75v-.008zM7.5 15h.008v.008H7.5V15zm0 2.25h.008v.008H7.5v-.008zm6.75-4.5h.008v.008h-.008v-.008zm0 2.25h.008v.008h-.008V15zm0 2.25h.008v.008h-.008v-.008zm2.25-4.5h.008v.008H16.5v-.008zm0 2.25h.008v.008H16.5V15z\"></path></svg></div>";

    private const string TileGridClass = "eds-tile-grid grid-cols-[repeat(auto-fill,minmax(30ch,1fr))]";

    [Inject] private NavigationManager NavManager { get; set; }

    [Parameter] public TenantSettingMapping ActiveTenant { get; set; }
    [Parameter] public HomeData HomeData { get; set; }
    [Parameter] public ActivityData[] Activities { get; set; }
    [Parameter] public bool CanRescheduleAgreements { get; set; }
    [Parameter] public UserType UserType { get; set; }

    /// <summary>
    /// Falls back to "GBP" when either the tenant or its default currency is null. This code goes
    /// into listing query strings, while the symbol below prefixes the value tiles.
    /// </summary>
    private string TenantsDefaultCurrencyCode => ActiveTenant?.DefaultCurrency?.Code ?? "GBP";
    private string TenantsDefaultCurrencySymbol => ActiveTenant?.DefaultCurrency?.Symbol ?? "£";

    /// <summary>
    /// Expression-bodied, so the carousel data is rebuilt on every access, once per render.
    /// </summary>
    private DataForCarouselTile[] LongestOutstandingSettlements =>
        HomeData.GetLongestOutstanding(HomePage.Y_X_ValueToSettle, TenantsDefaultCurrencySymbol);

    private DataForCarouselTile[] HighestValueSettlements =>
        HomeData.GetHighestValue(HomePage.Y_X_ValueToSettle, TenantsDefaultCurrencySymbol);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals per source position so Blazor's diff can match
        // frames between renders. The helpers take distinct outer numbers (8, 9, 14–19, 22) and
        // use regions for their inner frames.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "grid 3xl:grid-cols-[1fr_1fr_22rem_22rem] grid-cols-[1fr_1fr] gap-8 pb-8");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "col-start-1 3xl:row-start-1 row-start-2 md:row-start-3");
        builder.OpenComponent<Shared.Activity.ActivityTile>(4);
        builder.AddComponentParameter(5, "ActivityData", Activities);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "col-start-2 3xl:row-start-1 row-start-2 col-span-auto space-y-8 md:row-start-3");
        // Both carousels stack in the second column, each with its own element id.
        AddCarouselTile(builder, 8, "outstanding-settlements-carousel", LongestOutstandingSettlements, HomePage.LongestOutstandingSettlements);
        AddCarouselTile(builder, 9, "value-settlements-carousel", HighestValueSettlements, HomePage.HighestValueSettlements);
        builder.CloseElement();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "3xl:col-start-3 3xl:row-start-1 col-start-1 3xl:col-span-1 col-span-2 row-start-1 md:row-start-2");
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", TileGridClass);

        // This copy of the button carries `3xl:hidden block`, so it shows below the 3xl
        // breakpoint. The copy at 158 is wrapped in `3xl:block hidden`, so exactly one of the two
        // is visible at any width. The lambda starts at sequence 0 because it renders inside its
        // own fragment.
        AddWritePermissionsView(builder, 14, content =>
            AddGenerateSettlementButton(content, 0, "1_5xl:w-full h-40 bg-blue-80 p-6 rounded shadow-md rounded-lg cursor-pointer hover:bg-steel-10 group focus:bg-steel-10 3xl:hidden block"));

        // Count tiles pass no currency symbol; value tiles pass the tenant symbol. A missing count
        // therefore shows "--", and a missing value shows, say, "£--".
        AddHeadlineTile(builder, 15, "outstanding-settlements-count",
            SettlementsListingUri("Outstanding"),
            GetFormattedValueOrDefault(HomeData?.HeadlineTilesClaimAndSettlementsData?.OutstandingEntitiesCount),
            HomePage.NumberOfOutstandingSettlements);

        AddHeadlineTile(builder, 16, "outstanding-settlements-value",
            SettlementsListingUri("Outstanding"),
            GetFormattedValueOrDefault(HomeData?.HeadlineTilesClaimAndSettlementsData?.OutstandingEntitiesValue, TenantsDefaultCurrencySymbol),
            HomePage.TotalValueOfOutstandingSettlements);

        AddHeadlineTile(builder, 17, "queried-settlements-count",
            SettlementsListingUri("Queried"),
            GetFormattedValueOrDefault(HomeData?.HeadlineTilesClaimAndSettlementsData?.QueriedEntitiesCount),
            HomePage.NumberOfQueriedSettlements);

        AddHeadlineTile(builder, 18, "queried-settlements-value",
            SettlementsListingUri("Queried"),
            GetFormattedValueOrDefault(HomeData?.HeadlineTilesClaimAndSettlementsData?.QueriedEntitiesValue, TenantsDefaultCurrencySymbol),
            HomePage.TotalValueOfQueriedSettlements);

        // The tile appears only when all three conditions hold. `&&` short-circuits, so
        // `ActiveTenant` is read only when `CanRescheduleAgreements` is true. For example, a
        // `Collaborator` with rescheduling rights and auto-scheduling on still sees no tile.
        // Sequence 19 stays reserved, so the diff handles the tile appearing or vanishing.
        if (CanRescheduleAgreements && ActiveTenant.EnableAutoScheduling && UserType != UserType.Collaborator)
        {
            AddHeadlineTile(builder, 19, "agreements-failed-to-schedule-count",
                NavManager.ToAbsoluteUri($"/{ActiveTenant.TenantIdentifier}/settlement-agreements-listing?scheduledStatus=Errored"),
                GetFormattedValueOrDefault(HomeData?.HeadlineTilesAgreementData?.FailedToScheduleAgreementsCount),
                HomePage.NumberOfAgreementsFailedToSchedule);
        }

        // Closes the tile grid and then its layout column, opened at 119 and 117.
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "3xl:block hidden");
        AddWritePermissionsView(builder, 22, content =>
        {
            content.OpenElement(0, "div");
            content.AddAttribute(1, "class", "3xl:col-start-4 col-start-1 row-start-1 3xl:col-span-1 col-span-2");
            content.OpenElement(2, "div");
            content.AddAttribute(3, "class", TileGridClass);
            AddGenerateSettlementButton(content, 4, "1_5xl:w-full h-40 bg-blue-80 p-6 rounded shadow-md rounded-lg cursor-pointer hover:bg-steel-10 group focus:bg-steel-10");
            content.CloseElement();
            content.CloseElement();
        });
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Builds an absolute link against the app's base URI. For example, tenant identifier "t1" with
    /// no default currency gives "/t1/settlements-listing?status=Outstanding&amp;currency=GBP".
    /// </summary>
    private Uri SettlementsListingUri(string status) =>
        NavManager.ToAbsoluteUri($"/{ActiveTenant.TenantIdentifier}/settlements-listing?status={status}&currency={TenantsDefaultCurrencyCode}");

    /// <summary>
    /// Wraps a `CarouselTile` in a div with the given id, always in settlements mode.
    /// </summary>
    private static void AddCarouselTile(RenderTreeBuilder builder, int sequence, string id, DataForCarouselTile[] entities, string heading)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", id);
        builder.OpenComponent<CarouselTile>(2);
        builder.AddComponentParameter(3, "Entities", entities);
        builder.AddComponentParameter(4, "IsSettlementsMode", true);
        // The heading string is wrapped in a `RenderFragment`, so it is passed as `AddAttribute`
        // content rather than as a plain string parameter.
        builder.AddAttribute(5, "Heading", (RenderFragment)(headingBuilder => headingBuilder.AddContent(0, heading)));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders a `HeadlineTile` inside an unstyled anchor. Clicking anywhere on the tile follows
    /// `href`, and the outer div's id identifies the tile.
    /// </summary>
    private static void AddHeadlineTile(RenderTreeBuilder builder, int sequence, string id, Uri href, string heading, string subHeading)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", id);
        builder.OpenElement(2, "a");
        builder.AddAttribute(3, "href", href);
        builder.AddAttribute(4, "class", "no-underline");
        builder.OpenComponent<HeadlineTile>(5);
        builder.AddComponentParameter(6, "Heading", heading);
        builder.AddComponentParameter(7, "SubHeading", subHeading);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Nests `content` as the `ChildContent` of a `View` with `HasAnyWritePermissions` set to true,
    /// which is itself the `ChildContent` of a `PermissionsView`. Whether `content` shows depends
    /// on those components.
    /// </summary>
    private static void AddWritePermissionsView(RenderTreeBuilder builder, int sequence, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<PermissionsView>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(viewBuilder =>
        {
            viewBuilder.OpenComponent<View>(0);
            viewBuilder.AddComponentParameter(1, "HasAnyWritePermissions", (bool?)true);
            // `content` keeps its own sequence space, so callers' fragments may start at 0.
            viewBuilder.AddAttribute(2, "ChildContent", content);
            viewBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void AddGenerateSettlementButton(RenderTreeBuilder builder, int sequence, string cssClass)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "class", cssClass);
        // Creating the callback with `this` as receiver makes Blazor re-render this component
        // after `GenerateSettlement` runs.
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GenerateSettlement));
        builder.OpenElement(3, "h2");
        builder.AddAttribute(4, "class", "text-left md:mb-2 text-white group-hover:text-green-50 group-focus:text-green-50");
        // The button label is localized text from `General`, not a literal.
        builder.AddContent(5, General.GenerateSettlements);
        builder.CloseElement();
        // Inserts the icon constant as raw markup, without HTML escaping.
        builder.AddMarkupContent(6, GenerateSettlementIcon);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// A null value gives the symbol followed by "--". Otherwise the symbol is prefixed to the
    /// no-decimal text from `FormatValueHelper`. With the default empty symbol, count tiles get no
    /// prefix.
    /// </summary>
    private static string GetFormattedValueOrDefault(decimal? value, string currencySymbol = "")
    {
        if (!value.HasValue)
        {
            return $"{currencySymbol}--";
        }

        return $"{currencySymbol}{FormatValueHelper.FormatValueWithNoDecimalPoints(value)}";
    }

    /// <summary>
    /// Navigates within the app to the active tenant's generate-settlements page. Both button
    /// copies reach it through the click callback at 227.
    /// </summary>
    private void GenerateSettlement() => NavManager.NavigateTo($"/{ActiveTenant.TenantIdentifier}/generate-settlements");
}
