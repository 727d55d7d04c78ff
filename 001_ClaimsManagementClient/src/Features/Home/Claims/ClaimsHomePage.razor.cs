/*
 * Builds the claims home page in code through BuildRenderTree instead of Razor markup. It lays out
 * an activity tile, two carousels of claims, a grid of headline tiles that link to filtered
 * listings, and a generate-claim button. The parent passes in the tenant, home data, activities
 * and rescheduling flag as parameters. Missing figures show as a dash placeholder, and a missing
 * tenant currency falls back to GBP and £. Each helper numbers its frames from zero, so every
 * helper call is wrapped in its own region. The generate-claim button is rendered twice, one copy
 * per screen-size breakpoint, and both copies sit behind a write-permission check.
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

namespace ClaimsManagement.Client.Features.Home.Claims;

/// <summary>
/// Component restricted by the Authorize attribute; all of its output comes from BuildRenderTree
/// below.
/// </summary>
[Authorize]
public class ClaimsHomePage : ComponentBase
{
    /// <summary>
    /// Utility classes for the button; the narrow-layout copy appends 3xl:hidden block to this
    /// string.
    /// </summary>
    private const string GenerateClaimButtonClass = "1_5xl:w-full h-40 bg-blue-80 p-6 rounded shadow-md rounded-lg cursor-pointer hover:bg-steel-10 group focus:bg-steel-10";
    private const string TileGridClass = "eds-tile-grid grid-cols-[repeat(auto-fill,minmax(30ch,1fr))]";
    /// <summary>
    /// Inserted verbatim by AddMarkupContent, so it is emitted as raw HTML rather than as encoded
    /// text.
    /// </summary>
    private const string GenerateClaimIcon = "<div class=\"3xl:w-16 3xl:h-16 md:w-12 md:h-12\"><svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"1.5\" stroke=\"currentColor\" class=\"3xl:w-16 3xl:h-16 md:w-12 md:h-12 text-white group-hover:text-green-50 group-focus:text-green-50\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M6.75 3v2.25M17.25 3v2.25M3 18.75V7.5a2.25 2.25 0 012.25-2.25h13.5A2.25 2.25 0 0121 7.5v11.25m-18 0A2.25 2.25 0 005.25 21h13.5A2.25 2.25 0 0021 18.75m-18 0v-7.5A2.25 2.25 0 015.25 9h13.5A2.25 2.25 0 0121 11.25v7.5m-9-6h.008v.008H12v-.008zM12 15h.008v.008H12V15zm0 2.25h.008v.008H12v-.008zM9.75 15h.008v.008H9.75V15zm0 2.25h.008v.008H9.75v-.008zM7.5 15h.008v.008H7.5V15zm0 2.25h.008v.008H7.5v-.008zm6.75-4.5h.008v.008h-.008v-.008zm0 2.25h.008v.008h-.008V15zm0 2.25h.008v.008h-.008v-.008zm2.25-4.5h.008v.008H16.5v-.008zm0 2.25h.008v.008H16.5V15z\"></path></svg></div>";

    [Inject] private NavigationManager NavManager { get; set; } = null!;

    /// <summary>
    /// Must be set before the first render, because BuildRenderTree and GenerateClaim read
    /// TenantIdentifier and EnableAutoScheduling from it without a null check.
    /// </summary>
    [Parameter] public TenantSettingMapping ActiveTenant { get; set; } = null!;
    /// <summary>
    /// May be null, in which case every headline tile shows the placeholder from
    /// GetFormattedValueOrDefault.
    /// </summary>
    [Parameter] public HomeData? HomeData { get; set; }
    [Parameter] public ActivityData[] Activities { get; set; } = null!;
    [Parameter] public bool CanRescheduleAgreements { get; set; }
    [Parameter] public UserType UserType { get; set; }

    /// <summary>
    /// Both fallbacks apply when either the tenant or its default currency is null, so links then
    /// filter on currency=GBP and values are prefixed with £.
    /// </summary>
    private string TenantsDefaultCurrencyCode => ActiveTenant?.DefaultCurrency?.Code ?? "GBP";
    private string TenantsDefaultCurrencySymbol => ActiveTenant?.DefaultCurrency?.Symbol ?? "£";

    /// <summary>
    /// Recomputed on each access; BuildRenderTree reads each of these once per render and passes
    /// the tenant's symbol for the value text.
    /// </summary>
    private DataForCarouselTile[] LongestOutstandingClaims => HomeData.GetLongestOutstanding(Languages.Features.Home.HomePage.Y_X_ValueToClaim, TenantsDefaultCurrencySymbol);
    private DataForCarouselTile[] HighestValueClaims => HomeData.GetHighestValue(Languages.Features.Home.HomePage.Y_X_ValueToClaim, TenantsDefaultCurrencySymbol);

    /// <summary>
    /// A null value becomes the symbol followed by two dashes, e.g. £-- for a value tile, or just
    /// -- for a count tile, which passes no symbol. Otherwise the symbol is prefixed to the
    /// helper's no-decimal formatting.
    /// </summary>
    private static string GetFormattedValueOrDefault(decimal? value, string currencySymbol = "")
        => value is null ? currencySymbol + "--" : currencySymbol + FormatValueHelper.FormatValueWithNoDecimalPoints(value);

    /// <summary>
    /// forceLoad false keeps navigation inside the client-side router instead of reloading the
    /// page; e.g. tenant t1 goes to /t1/generate.
    /// </summary>
    private void GenerateClaim() => NavManager.NavigateTo($"/{ActiveTenant.TenantIdentifier}/generate", forceLoad: false);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Base path shared by the four claim tiles; each one appends a status and the tenant's
        // currency code as query parameters.
        var claimsListingUrl = $"/{ActiveTenant.TenantIdentifier}/claims-listing";
        var claimsAndSettlements = HomeData?.HeadlineTilesClaimAndSettlementsData;

        // Outer grid with two columns below the 3xl breakpoint and four at 3xl, where the headline
        // tiles take the third column and the wide generate button the fourth.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "grid 3xl:grid-cols-[1fr_1fr_22rem_22rem] grid-cols-[1fr_1fr] gap-8 pb-8");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "col-start-1 3xl:row-start-1 row-start-2 md:row-start-3");
        builder.OpenComponent<ActivityTile>(4);
        builder.AddComponentParameter(5, "ActivityData", Activities);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "col-start-2 3xl:row-start-1 row-start-2 col-span-auto space-y-8 md:row-start-3");
        // Regions give each helper call its own sequence-number scope, so the helpers can reuse
        // numbers from 0 without clashing with the numbers around them.
        builder.OpenRegion(8);
        RenderCarousel(builder, "outstanding-claims-carousel", LongestOutstandingClaims, Languages.Features.Home.HomePage.LongestOutstandingClaims);
        builder.CloseRegion();
        builder.OpenRegion(9);
        RenderCarousel(builder, "value-claims-carousel", HighestValueClaims, Languages.Features.Home.HomePage.HighestValueClaims);
        builder.CloseRegion();
        builder.CloseElement();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "3xl:col-start-3 3xl:row-start-1 col-start-1 3xl:col-span-1 col-span-2 row-start-1 md:row-start-2");
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", TileGridClass);

        builder.OpenRegion(14);
        // Narrow-layout copy of the button, hidden at 3xl; the copy rendered in region 22 is the
        // one shown at 3xl.
        RenderWithWritePermissions(builder, content => RenderGenerateClaimButton(content, GenerateClaimButtonClass + " 3xl:hidden block"));
        builder.CloseRegion();

        builder.OpenRegion(15);
        // Count tiles pass no symbol and value tiles pass the tenant symbol, while each pair links
        // to the same status-filtered listing.
        RenderHeadlineTile(builder, "outstanding-claims-count",
            $"{claimsListingUrl}?status=Outstanding&currency={TenantsDefaultCurrencyCode}",
            GetFormattedValueOrDefault(claimsAndSettlements?.OutstandingEntitiesCount),
            Languages.Features.Home.HomePage.NumberOfOutstandingClaims);
        builder.CloseRegion();

        builder.OpenRegion(16);
        RenderHeadlineTile(builder, "outstanding-claims-value",
            $"{claimsListingUrl}?status=Outstanding&currency={TenantsDefaultCurrencyCode}",
            GetFormattedValueOrDefault(claimsAndSettlements?.OutstandingEntitiesValue, TenantsDefaultCurrencySymbol),
            Languages.Features.Home.HomePage.TotalValueOfOutstandingClaims);
        builder.CloseRegion();

        builder.OpenRegion(17);
        RenderHeadlineTile(builder, "queried-claims-count",
            $"{claimsListingUrl}?status=Queried&currency={TenantsDefaultCurrencyCode}",
            GetFormattedValueOrDefault(claimsAndSettlements?.QueriedEntitiesCount),
            Languages.Features.Home.HomePage.NumberOfQueriedClaims);
        builder.CloseRegion();

        builder.OpenRegion(18);
        RenderHeadlineTile(builder, "queried-claims-value",
            $"{claimsListingUrl}?status=Queried&currency={TenantsDefaultCurrencyCode}",
            GetFormattedValueOrDefault(claimsAndSettlements?.QueriedEntitiesValue, TenantsDefaultCurrencySymbol),
            Languages.Features.Home.HomePage.TotalValueOfQueriedClaims);
        builder.CloseRegion();

        // The failed-to-schedule tile appears only when all three hold: the caller grants
        // rescheduling, the tenant has auto-scheduling on, and the user is not a collaborator.
        // Otherwise the grid shows just the four claim tiles.
        if (CanRescheduleAgreements && ActiveTenant.EnableAutoScheduling && UserType != UserType.Collaborator)
        {
            // The region keeps this conditional tile's numbering separate, so the tile can appear
            // or vanish between renders and still diff cleanly against the fixed tiles before it.
            builder.OpenRegion(19);
            // Links to the agreements listing filtered to errored scheduling, not to the claims
            // listing used by the tiles above.
            RenderHeadlineTile(builder, "agreements-failed-to-schedule-count",
                $"/{ActiveTenant.TenantIdentifier}/claim-agreements-listing?scheduledStatus=Errored",
                GetFormattedValueOrDefault(HomeData?.HeadlineTilesAgreementData?.FailedToScheduleAgreementsCount),
                Languages.Features.Home.HomePage.NumberOfAgreementsFailedToSchedule);
            builder.CloseRegion();
        }

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "3xl:block hidden");
        builder.OpenRegion(22);
        // This lambda writes to its own fragment builder, so its numbering restarts at 0
        // independently of the outer builder.
        RenderWithWritePermissions(builder, content =>
        {
            content.OpenElement(0, "div");
            content.AddAttribute(1, "class", "3xl:col-start-4 col-start-1 row-start-1 3xl:col-span-1 col-span-2");
            content.OpenElement(2, "div");
            content.AddAttribute(3, "class", TileGridClass);
            content.OpenRegion(4);
            RenderGenerateClaimButton(content, GenerateClaimButtonClass);
            content.CloseRegion();
            content.CloseElement();
            content.CloseElement();
        });
        builder.CloseRegion();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Wraps a CarouselTile in a div carrying the given id. The heading string is set as a
    /// RenderFragment, and claims mode is fixed by passing IsSettlementsMode false.
    /// </summary>
    private static void RenderCarousel(RenderTreeBuilder builder, string id, DataForCarouselTile[] entities, string heading)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", id);
        builder.OpenComponent<CarouselTile>(2);
        builder.AddComponentParameter(3, "Entities", entities);
        builder.AddComponentParameter(4, "IsSettlementsMode", false);
        builder.AddAttribute(5, "Heading", (RenderFragment)(headingBuilder => headingBuilder.AddContent(6, heading)));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Hands content to a View inside PermissionsView with HasAnyWritePermissions set to true;
    /// whether content appears is decided by those components, not here.
    /// </summary>
    private static void RenderWithWritePermissions(RenderTreeBuilder builder, RenderFragment content)
    {
        builder.OpenComponent<PermissionsView>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(permissions =>
        {
            permissions.OpenComponent<View>(2);
            permissions.AddComponentParameter(3, "HasAnyWritePermissions", (bool?)true);
            permissions.AddAttribute(4, "ChildContent", content);
            permissions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The click callback is created with this component as its receiver, so the component is given
    /// a chance to re-render after GenerateClaim runs.
    /// </summary>
    private void RenderGenerateClaimButton(RenderTreeBuilder builder, string cssClass)
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "id", "generate-claim");
        builder.AddAttribute(2, "class", cssClass);
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GenerateClaim));
        builder.OpenElement(4, "h2");
        builder.AddAttribute(5, "class", "text-left md:mb-2 text-white group-hover:text-green-50 group-focus:text-green-50");
        builder.AddContent(6, Languages.General.General.GenerateClaims);
        builder.CloseElement();
        builder.AddMarkupContent(7, GenerateClaimIcon);
        builder.CloseElement();
    }

    /// <summary>
    /// heading carries the formatted figure and subHeading the label. ToAbsoluteUri resolves the
    /// relative href against the app's base URI before it is written to the anchor.
    /// </summary>
    private void RenderHeadlineTile(RenderTreeBuilder builder, string id, string href, string heading, string subHeading)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", id);
        builder.OpenElement(2, "a");
        builder.AddAttribute(3, "href", NavManager.ToAbsoluteUri(href));
        builder.AddAttribute(4, "class", "no-underline");
        builder.OpenComponent<HeadlineTile>(5);
        builder.AddComponentParameter(6, "Heading", heading);
        builder.AddComponentParameter(7, "SubHeading", subHeading);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }
}
