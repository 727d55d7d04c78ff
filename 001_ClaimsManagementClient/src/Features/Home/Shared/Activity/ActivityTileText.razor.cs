/*
 * Renders the line describing one activity entry: the actor (or "System"), an event-specific
 * phrase, an optional item name, and a relative timestamp with the full date as a tooltip.
 * OnParametersSet resolves the text attribute for the event type and the claim-or-settlement mode,
 * then builds the default item link. BuildRenderTree reads counts and amounts from the entry's
 * JSON metadata and formats them into the singular or plural template. For some aggregated events
 * it replaces the link with a filtered listing URL. _urlData therefore carries state from
 * parameter setting into rendering, and the link check at the end of the render reads whatever
 * value the switch left in it.
 */
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Shared.Attributes;
using ClaimsManagement.Shared.Extensions;
using Humanizer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Text.Json.Nodes;
using ClaimsManagement.Shared.Features.Permissions;
using ClaimsManagement.Shared.Features.Shared;

namespace ClaimsManagement.Client.Features.Home.Shared.Activity;

[Authorize]
public class ActivityTileText : ComponentBase
{
    [CascadingParameter] TenantSettingMapping? ActiveTenant { get; set; }
    [Parameter] public ActivityData? ActivityData { get; set; }

    private string _urlData = string.Empty;
    private ActivityTileTextAttribute _activityTileTextAttribute = null!;
    private PermissionMode _permissionMode;

    private int _numberOfClaims;
    private int _numberOfAgreements;

    protected override void OnParametersSet()
    {
        _activityTileTextAttribute = ActivityData!.Type.GetCustomAttribute<ActivityTileTextAttribute>();
        // Must run before the next line, because claimOrSettlement reads _permissionMode.
        _permissionMode = ActivityData.Type.GetPermissionMode();
        // For example, tenant "acme" in settlements mode with UrlData 42 gives
        // "/acme/settlement/42". Without UrlData, the item is later shown as plain text.
        _urlData = ActivityData.UrlData.HasValue ? $"/{ActiveTenant!.TenantIdentifier}/{claimOrSettlement}/{ActivityData.UrlData}" : string.Empty;
    }
    /// <summary>
    /// This is a property, so every access reparses the metadata JSON. listingUrl reads it twice
    /// more. When the metadata is null, the null-forgiving reads in the render switch throw for
    /// event types that need metadata.
    /// </summary>
    private JsonNode? data => ActivityData!.ActivityMetaData != null ? JsonNode.Parse(ActivityData.ActivityMetaData) : null;

    private string activityItem => ActivityData!.Item ?? string.Empty;
    /// <summary>
    /// The null-conditional covers renders in which the attribute lookup produced nothing, so the
    /// text falls back to empty.
    /// </summary>
    private string activityTileTextSingular => _activityTileTextAttribute?.GetSingularString() ?? string.Empty;
    private string activityTileTextPlural => _activityTileTextAttribute?.GetPluralString() ?? string.Empty;
    private string claimOrSettlement => _permissionMode == PermissionMode.Settlements ? "settlement" : "claim";

    /// <summary>
    /// For example, tenant "acme", claims mode, partnerId 7 and nameTemplate "Q1" give
    /// "/acme/claims-listing?partnerId=7&amp;name=Q1".
    /// </summary>
    private string listingUrl => $"/{ActiveTenant!.TenantIdentifier}/{claimOrSettlement}s-listing?partnerId={data!["partnerId"]}&name={data["nameTemplate"]}";

    /// <summary>
    /// Uses five consecutive sequence numbers starting at sequence, so callers space their starting
    /// values five apart. Non-breaking spaces on both sides keep the phrase apart from the bold
    /// name and item.
    /// </summary>
    private static void RenderSpacedText(RenderTreeBuilder builder, int sequence, string text)
    {
        builder.OpenElement(sequence, "span");
        builder.AddAttribute(sequence + 1, "class", "3xl:text-md_sm");
        builder.AddContent(sequence + 2, "\u00A0");
        builder.AddContent(sequence + 3, text);
        builder.AddContent(sequence + 4, "\u00A0");
        builder.CloseElement();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "px-4 pb-8 rounded-xl mr-auto w-full activity-tile-description");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "leading-snug mb-1");

        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "font-bold 3xl:text-md_sm");
        builder.AddContent(6, ActivityData!.Person ?? "System");
        builder.CloseElement();

        // Event types not listed here render only the actor, the item and the timestamp.
        switch (ActivityData.Type)
        {
            case ActivityLogEvent.ClaimCreated:
            case ActivityLogEvent.ClaimEdited:
            case ActivityLogEvent.ClaimDeleted:
            case ActivityLogEvent.ClaimApproved:
            case ActivityLogEvent.ClaimWorkflowStopped:
            case ActivityLogEvent.ClaimCommentAdded:
            case ActivityLogEvent.ClaimFileUploaded:
            case ActivityLogEvent.ClaimFileDeleted:
            case ActivityLogEvent.ClaimAdvancedToClosedState:
            case ActivityLogEvent.SettlementCreated:
            case ActivityLogEvent.SettlementDeleted:
            case ActivityLogEvent.SettlementApproved:
            case ActivityLogEvent.SettlementWorkflowStopped:
            case ActivityLogEvent.SettlementCommentAdded:
            case ActivityLogEvent.SettlementFileUploaded:
            case ActivityLogEvent.SettlementFileDeleted:
            case ActivityLogEvent.SettlementAdvancedToClosedState:
                // The singular template is used as is, with no format arguments.
                RenderSpacedText(builder, 7, activityTileTextSingular);
                break;

            case ActivityLogEvent.ClaimsGeneratedForAgreement:
            case ActivityLogEvent.ClaimsScheduledForAgreement:
            case ActivityLogEvent.SettlementsGeneratedForAgreement:
                // Exactly one claim keeps the singular text and the item link. Any other count,
                // including zero, uses the plural template with the count at {0} and points the
                // link at the listing. For example, 3 claims gives string.Format(plural, 3).
                _numberOfClaims = (int)data!["claimsCreated"]!;
                if (_numberOfClaims == 1)
                {
                    RenderSpacedText(builder, 12, activityTileTextSingular);
                }
                else
                {
                    _urlData = listingUrl;
                    RenderSpacedText(builder, 17, string.Format(activityTileTextPlural, _numberOfClaims));
                }
                break;

            case ActivityLogEvent.AgreementsAddedToClaim:
            case ActivityLogEvent.ClaimAgreementsRemoved:
            case ActivityLogEvent.AgreementsAddedToSettlement:
            case ActivityLogEvent.SettlementAgreementsRemoved:
                // Unlike the claim cases, the agreement count changes only the wording, never the
                // link.
                _numberOfAgreements = (int)data!["count"]!;
                if (_numberOfAgreements == 1)
                {
                    RenderSpacedText(builder, 22, activityTileTextSingular);
                }
                else
                {
                    RenderSpacedText(builder, 27, string.Format(activityTileTextPlural, _numberOfAgreements));
                }
                break;

            case ActivityLogEvent.ClaimsGeneratedForAgreements:
            case ActivityLogEvent.ClaimsScheduledForAgreements:
            case ActivityLogEvent.SettlementsGeneratedForAgreements:
            case ActivityLogEvent.SettlementsScheduledForAgreements:
            {
                _numberOfClaims = (int)data!["claimsCreated"]!;
                _numberOfAgreements = (int)data["count"]!;
                // The singular template receives the agreement count as {0}. The plural template
                // receives claims as {0} and agreements as {1}. For example, 1 claim and 4
                // agreements gives Format(singular, 4).
                var text = _numberOfClaims == 1
                    ? string.Format(activityTileTextSingular, _numberOfAgreements)
                    : string.Format(activityTileTextPlural, _numberOfClaims, _numberOfAgreements);
                _urlData = _numberOfClaims == 1 ? _urlData : listingUrl;

                // This case writes its own span instead of RenderSpacedText so that it can append
                // an icon link to _urlData. The anchor is emitted even when _urlData is empty.
                builder.OpenElement(32, "span");
                builder.AddAttribute(33, "class", "3xl:text-md_sm");
                builder.AddMarkupContent(34, "\n                    &nbsp;");
                builder.AddContent(35, text);
                builder.AddMarkupContent(36, "&nbsp;\n                    ");
                builder.OpenElement(37, "a");
                builder.AddAttribute(38, "alt", "Go to activity");
                builder.AddAttribute(39, "href", _urlData);
                builder.AddAttribute(40, "class", "w-5 h-5 relative top-[3px] bg-white");
                builder.AddMarkupContent(41, "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"1.5\" stroke=\"currentColor\" class=\"w-5 h-5\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M13.5 6H5.25A2.25 2.25 0 0 0 3 8.25v10.5A2.25 2.25 0 0 0 5.25 21h10.5A2.25 2.25 0 0 0 18 18.75V10.5m-10.5 6L21 3m0 0h-5.25M21 3v5.25\"></path></svg>");
                builder.CloseElement();
                builder.CloseElement();
                break;
            }

            case ActivityLogEvent.ClaimPaymentAllocated:
            case ActivityLogEvent.SettlementPaymentAllocated:
            {
                // Currency may be null, which string.Format renders as empty. "F2" fixes two
                // decimals using the current culture, so 12.5 becomes "12.50".
                var currency = (string?)data!["currency"];
                var allocationValue = (decimal)data["allocationValue"]!;
                RenderSpacedText(builder, 42, string.Format(activityTileTextSingular, currency, allocationValue.ToString("F2")));
                break;
            }

            case ActivityLogEvent.ClaimPaymentCreated:
            case ActivityLogEvent.SettlementPaymentCreated:
            {
                var paymentReference = (string?)data!["paymentReference"];
                var paymentCurrency = (string?)data["paymentCurrency"];
                var paymentValue = (decimal)data["paymentValue"]!;
                // Only a trailing non-breaking space is added here, with none before the text.
                builder.OpenElement(47, "span");
                builder.AddAttribute(48, "class", "3xl:text-md_sm");
                builder.AddContent(49, string.Format(activityTileTextSingular, paymentReference, paymentCurrency, paymentValue.ToString("F2")));
                builder.AddContent(50, "\u00A0");
                builder.CloseElement();
                break;
            }

            case ActivityLogEvent.ClaimAdvanced:
            case ActivityLogEvent.SettlementAdvanced:
            {
                // Here the plural slot holds alternate wording for advances out of a draft step,
                // not a count form.
                var wasInDraftStep = (bool)data!["wasInDraftStep"]!;
                RenderSpacedText(builder, 51, wasInDraftStep ? activityTileTextPlural : activityTileTextSingular);
                break;
            }
        }

        // The item is a link only when both the URL and the item are non-empty. It is plain bold
        // text when only the item exists, and it is omitted when the item is empty.
        if (_urlData != string.Empty && activityItem != string.Empty)
        {
            builder.OpenElement(56, "a");
            builder.AddAttribute(57, "href", _urlData);
            builder.AddAttribute(58, "class", "font-bold 3xl:text-md_sm text-blue-60");
            builder.AddContent(59, activityItem);
            builder.CloseElement();
        }
        else if (activityItem != string.Empty)
        {
            builder.OpenElement(60, "span");
            builder.AddAttribute(61, "class", "font-bold 3xl:text-md_sm");
            builder.AddContent(62, activityItem);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.AddMarkupContent(63, "\n\n    ");

        builder.OpenElement(64, "p");
        builder.AddAttribute(65, "class", "leading-tight w-full text-black");
        builder.AddAttribute(66, "title", ActivityData.TimeStamp.ToString("dddd, dd MMMM"));
        // Humanizer gives relative text such as "2 hours ago", converted to sentence case.
        builder.AddContent(67, ActivityData.TimeStamp.Humanize().Transform(To.SentenceCase));
        builder.CloseElement();

        builder.CloseElement();
    }
}
