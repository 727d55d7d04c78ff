/*
 * Renders one activity-log entry as a tile with three parts: the acting person's name in bold, a
 * description of the event, and a relative timestamp whose tooltip shows the full date.
 * OnParametersSet caches the event type's text attribute and permission mode. BuildRenderTree then
 * emits the outer markup and hands off to BuildDescription, which switches on the event type and
 * reads that event's fields from the JSON metadata. The static helpers each wrap their markup in a
 * region, so their own sequence numbers can start at zero whatever number the caller passes.
 */
using System;
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Shared.Attributes;
using ClaimsManagement.Shared.Extensions;
using ClaimsManagement.Shared.Features.Permissions;
using ClaimsManagement.Shared.Features.Shared;
using Humanizer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Text.Json.Nodes;
using ActivityTileStrings = ClaimsManagement.Languages.General.ActivityTile;

namespace ClaimsManagement.Client.Features.Manage.Shared.Activity;

/// <summary>
/// Requires an authenticated user and builds its whole render tree in code; the activity entry
/// arrives as a parameter and the tenant as a cascading value.
/// </summary>
[Authorize]
public class ActivityTileText : ComponentBase
{
    /// <summary>
    /// Emitted through AddMarkupContent between the old and new value boxes in AddChange, so it is
    /// inserted as raw markup rather than escaped text.
    /// </summary>
    private const string ArrowIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"1.5\" stroke=\"currentColor\" class=\"w-4 h-4 mt-1 mx-1\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M4.5 12h15m0 0l-6.75-6.75M19.5 12l-6.75 6.75\"></path></svg>";

    /// <summary>
    /// Set in OnParametersSet and null when the event type has no such attribute, in which case the
    /// text properties at the bottom return empty strings.
    /// </summary>
    private ActivityTileTextAttribute _activityTileTextAttribute;
    /// <summary>
    /// Used only by the adjustment case, to choose between the settlement value label and the claim
    /// value label.
    /// </summary>
    private PermissionMode _permissionMode;
    [CascadingParameter]
    private TenantSettingMapping ActiveTenant { get; set; } = null!;

    [Parameter]
    public ActivityData ActivityData { get; set; } = null!;

    /// <summary>
    /// Blazor runs this before the render that follows each parameter change, so BuildDescription
    /// always sees the attribute and mode for the current ActivityData.Type.
    /// </summary>
    protected override void OnParametersSet()
    {
        _activityTileTextAttribute = ActivityData.Type.GetCustomAttribute<ActivityTileTextAttribute>();
        _permissionMode = ActivityData.Type.GetPermissionMode();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "px-4 pb-8 rounded-xl mr-auto w-full activity-tile-description");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "leading-snug mb-1");
        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "font-bold 3xl:text-md_sm");
        builder.AddContent(6, ActivityData.Person ?? "Contoso");
        builder.CloseElement();
        // The region gives BuildDescription its own sequence space, so its numbers cannot clash
        // with the 0 to 11 used in this method.
        builder.OpenRegion(7);
        BuildDescription(builder);
        builder.CloseRegion();
        builder.CloseElement();

        builder.OpenElement(8, "p");
        builder.AddAttribute(9, "class", "leading-tight w-full text-black mt-1");
        builder.AddAttribute(10, "title", ActivityData.TimeStamp.ToString("dddd, dd MMMM"));
        // Humanizer turns the timestamp into a relative phrase such as "2 hours ago" and then
        // capitalises the first letter.
        builder.AddContent(11, ActivityData.TimeStamp.Humanize().Transform(To.SentenceCase));
        builder.CloseElement();

        builder.CloseElement();
    }

    private void BuildDescription(RenderTreeBuilder builder)
    {
        // Each case reads only the keys its event writes. A missing key is tolerated as null by
        // the string casts, but not by the decimal and bool casts or by the AsArray and AsObject
        // calls. Each branch uses distinct sequence numbers, so the diff treats different event
        // types as different content.
        switch (ActivityData.Type)
        {
            case ActivityLogEvent.ClaimCreated:
            case ActivityLogEvent.ClaimDeleted:
            case ActivityLogEvent.SettlementCreated:
            case ActivityLogEvent.SettlementDeleted:
            case ActivityLogEvent.ClaimsGeneratedForAgreement:
            case ActivityLogEvent.ClaimsGeneratedForAgreements:
            case ActivityLogEvent.SettlementsGeneratedForAgreement:
            case ActivityLogEvent.SettlementsGeneratedForAgreements:
                AddText(builder, 0, activityTileTextSingular);
                break;

            case ActivityLogEvent.ClaimStatusEdited:
                AddText(builder, 1, alternativeSingularText);
                // No label is passed, so only the old and new status names appear, joined by the
                // arrow.
                AddChange(builder, 2, null, StatusName(data!["oldStatus"]), StatusName(data!["newStatus"]));
                break;

            case ActivityLogEvent.ClaimNameEdited:
            case ActivityLogEvent.SettlementNameEdited:
                AddText(builder, 3, alternativeSingularText);
                AddChange(builder, 4, null, (string?)data!["oldName"], (string?)data!["newName"]);
                break;

            case ActivityLogEvent.ClaimCommentAdded:
            case ActivityLogEvent.ClaimInternalCommentAdded:
            case ActivityLogEvent.ClaimWorkflowStopped:
            case ActivityLogEvent.ClaimQueried:
            case ActivityLogEvent.ClaimWorkflowContinued:
            case ActivityLogEvent.SettlementCommentAdded:
            case ActivityLogEvent.SettlementInternalCommentAdded:
            case ActivityLogEvent.SettlementWorkflowStopped:
            case ActivityLogEvent.SettlementQueried:
            case ActivityLogEvent.SettlementWorkflowContinued:
                AddText(builder, 5, activityTileTextSingular);
                AddDetail(builder, 6, (string?)data!["comment"]);
                break;

            case ActivityLogEvent.ClaimFileUploaded:
            case ActivityLogEvent.ClaimFileDeleted:
            case ActivityLogEvent.SettlementFileUploaded:
            case ActivityLogEvent.SettlementFileDeleted:
                AddText(builder, 7, activityTileTextSingular);
                AddDetail(builder, 8, (string?)data!["fileName"]);
                break;

            case ActivityLogEvent.ClaimAdvancedToClosedState:
            case ActivityLogEvent.SettlementAdvancedToClosedState:
                AddText(builder, 9, activityTileTextSingular);
                AddChange(builder, 10, ActivityTileStrings.Status, StatusName(data!["oldStatus"]), StatusName(data!["newStatus"]));
                break;

            case ActivityLogEvent.AgreementAddedToClaim:
            case ActivityLogEvent.ClaimAgreementRemoved:
            case ActivityLogEvent.AgreementsAddedToClaim:
            case ActivityLogEvent.ClaimAgreementsRemoved:
            case ActivityLogEvent.AgreementsAddedToSettlement:
            case ActivityLogEvent.SettlementAgreementsRemoved:
                // The stored agreement name fills the {0} placeholder of the attribute's format
                // string.
                _agreementName = (string?)data!["agreementName"];
                AddText(builder, 11, string.Format(activityTileTextSingular, _agreementName));
                break;

            case ActivityLogEvent.ClaimAdvanced:
            case ActivityLogEvent.SettlementAdvanced:
            {
                // Leaving a draft step shows the plural text instead of the singular text.
                var wasInDraftStep = (bool)data!["wasInDraftStep"]!;
                AddText(builder, 12, wasInDraftStep ? activityTileTextPlural : activityTileTextSingular);
                AddChange(builder, 13, ActivityTileStrings.Step, (string?)data!["oldStep"], (string?)data!["newStep"]);
                // The status change is optional for advances and is shown only when the metadata
                // records an old status.
                if (data!["oldStatus"] != null)
                {
                    AddChange(builder, 14, ActivityTileStrings.Status, StatusName(data!["oldStatus"]), StatusName(data!["newStatus"]));
                }
                // The metadata must hold an approvers array; each entry is read as a string and
                // gets its own box.
                AddApprovers(builder, 15, data!["approvers"]!.AsArray());
                break;
            }

            case ActivityLogEvent.ClaimApproved:
            case ActivityLogEvent.SettlementApproved:
                AddText(builder, 16, activityTileTextSingular);
                AddChange(builder, 17, ActivityTileStrings.Status, StatusName(data!["oldStatus"]), StatusName(data!["newStatus"]));
                AddApprovers(builder, 18, data!["approvers"]!.AsArray());
                break;

            case ActivityLogEvent.ClaimAdjusted:
            case ActivityLogEvent.SettlementAdjusted:
                AddText(builder, 19, activityTileTextSingular);
                AddChange(builder, 20,
                    _permissionMode == PermissionMode.Settlements ? ActivityTileStrings.SettlementValue : ActivityTileStrings.ClaimValue,
                    (decimal)data!["oldValue"]!,
                    (decimal)data!["newValue"]!);

                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "flex mt-1");
                builder.OpenElement(23, "p");
                builder.AddAttribute(24, "class", "leading-tight text-black p-1 pl-0");
                builder.AddContent(25, ActivityTileStrings.AgreementValues);
                builder.CloseElement();
                builder.CloseElement();

                // The adjustments object is keyed by a label, and each value holds oldValue and
                // newValue. For example, {"A": {"oldValue": 10, "newValue": 12}} renders "A 10 →
                // 12". Reusing sequence 26 inside the loop is the normal pattern for repeated
                // content.
                foreach (var adjustment in data!["adjustments"]!.AsObject())
                {
                    AddChange(builder, 26, adjustment.Key, (decimal)adjustment.Value!["oldValue"]!, (decimal)adjustment.Value!["newValue"]!);
                }
                break;

            case ActivityLogEvent.ClaimSettled:
            case ActivityLogEvent.SettlementSettled:
            case ActivityLogEvent.ClaimPosted:
            case ActivityLogEvent.SettlementPosted:
                AddText(builder, 27, activityTileTextSingular);
                AddChange(builder, 28, ActivityTileStrings.Status, StatusName(data!["oldStatus"]), StatusName(data!["newStatus"]));
                break;

            case ActivityLogEvent.ClaimPaymentAllocated:
            case ActivityLogEvent.SettlementPaymentAllocated:
            {
                var currency = (string?)data!["currency"];
                var allocationValue = (decimal)data!["allocationValue"]!;
                // The format string takes the currency as {0} and the amount as {1} with two
                // decimals. For example, 1234.5 becomes "1234.50", with the decimal separator
                // taken from the current culture.
                AddText(builder, 29, string.Format(activityTileTextSingular, currency, allocationValue.ToString("F2")));
                break;
            }

            default:
                // Any event type not listed above stops rendering with an exception.
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// The non-breaking spaces on both sides keep the description from running into the bold name
    /// or the next span, and unlike plain spaces they are not collapsed.
    /// </summary>
    private static void AddText(RenderTreeBuilder builder, int sequence, string? text)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "3xl:text-md_sm");
        builder.AddContent(2, "\u00A0");
        builder.AddContent(3, text);
        builder.AddContent(4, "\u00A0");
        builder.CloseElement();
        builder.CloseRegion();
    }

    private static void AddDetail(RenderTreeBuilder builder, int sequence, string? text)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "p-1 mt-1 bg-steel-10 rounded w-fit");
        builder.AddContent(2, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Values are rendered as content, so numbers and strings appear through their text form. A
    /// null label leaves out the label paragraph and drops leading-tight from both value boxes.
    /// </summary>
    private static void AddChange(RenderTreeBuilder builder, int sequence, string? label, object? oldValue, object? newValue)
    {
        var valueClass = label == null ? "p-1 bg-steel-10 rounded" : "leading-tight p-1 bg-steel-10 rounded";

        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex mt-1");
        if (label != null)
        {
            builder.OpenElement(2, "p");
            builder.AddAttribute(3, "class", "leading-tight text-black p-1 pl-0");
            builder.AddContent(4, label);
            builder.CloseElement();
        }
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", valueClass);
        builder.AddContent(7, oldValue);
        builder.CloseElement();
        builder.AddMarkupContent(8, ArrowIcon);
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", valueClass);
        builder.AddContent(11, newValue);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Writes the approved-by label followed by one box per approver; an empty array leaves only
    /// the label.
    /// </summary>
    private static void AddApprovers(RenderTreeBuilder builder, int sequence, JsonArray approvers)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex mt-1 align-center");
        builder.OpenElement(2, "p");
        builder.AddAttribute(3, "class", "leading-tight text-black p-1 pl-0");
        builder.AddContent(4, ActivityTileStrings.ApprovedBy);
        builder.CloseElement();
        foreach (var approver in approvers)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "p-1 bg-steel-10 rounded leading-tight mr-1");
            builder.AddContent(7, (string?)approver);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The JSON number is cast to int, then to ClaimStatus, and the enum's display name is
    /// returned. For example, 3 maps to the display name of ClaimStatus value 3.
    /// </summary>
    private static string StatusName(JsonNode? status) =>
        Enable.EnumDisplayName.EnumExtensions.GetDisplayName((ClaimStatus)(int)status!);

    /// <summary>
    /// Parsed again from the metadata string on every access, so each data! indexer in
    /// BuildDescription works on a fresh parse. It is null when there is no metadata, and indexing
    /// it then throws.
    /// </summary>
    private JsonNode? data => ActivityData.ActivityMetaData == null ? null : JsonNode.Parse(ActivityData.ActivityMetaData);
    /// <summary>
    /// Empty when the attribute is missing; string.Format with an empty format then also yields an
    /// empty string.
    /// </summary>
    private string activityTileTextSingular => _activityTileTextAttribute?.GetSingularString() ?? string.Empty;
    /// <summary>
    /// Used only by the status and name edit cases.
    /// </summary>
    private string alternativeSingularText => _activityTileTextAttribute?.GetAlternativeStringForManage() ?? string.Empty;
    /// <summary>
    /// Used only for advances out of a draft step.
    /// </summary>
    private string activityTileTextPlural => _activityTileTextAttribute?.GetPluralString() ?? string.Empty;
    /// <summary>
    /// Written only by the agreement cases, just before it is substituted into the text.
    /// </summary>
    private string _agreementName = string.Empty;
}
