/*
 * Builds a recent-activity card for the active tenant directly through the render tree. It shows
 * an error line when the activity array is null, an empty-state line when it has no entries, and
 * otherwise one row per entry that feeds the same entry to an ActivityTileTimeline and an
 * ActivityTileText. ClaimAdvanced entries whose status did not change are left out. Before each
 * render, OnParametersSetAsync fetches the tenant's permissions and keeps the user type. Only
 * platform and tenant admins get a show-more button that navigates to the tenant's activity
 * listing.
 */
using System.Text.Json.Nodes;
using ClaimsManagement.Client.Features.Permissions;
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Shared.Features.Permissions;
using ClaimsManagement.Shared.Features.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ActivityTileResources = ClaimsManagement.Languages.General.ActivityTile;

namespace ClaimsManagement.Client.Features.Home.Shared.Activity;

[Authorize]
public class ActivityTile : ComponentBase
{
    [Inject] private IPermissionsService PermissionsService { get; set; } = null!;
    [Inject] private NavigationManager NavManager { get; set; } = null!;

    [CascadingParameter] public TenantSettingMapping? ActiveTenant { get; set; }
    [Parameter][EditorRequired] public ActivityData[]? ActivityData { get; set; }

    /// <summary>
    /// Requires a cascaded tenant. For example, identifier "acme" navigates to
    /// "/acme/activity-listing".
    /// </summary>
    private void ActivityListing() => NavManager.NavigateTo($"/{ActiveTenant!.TenantIdentifier}/activity-listing");
    private UserType _userType;
    /// <summary>
    /// Blazor renders once when this awaited call yields and again when it completes, so the first
    /// render sees _userType at its default value.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        var permissions = await PermissionsService.GetPermissionsForTenant(ActiveTenant);
        _userType = permissions.UserType;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed per code position, not per item, because the renderer diffs
        // by them. Each branch keeps its own range, and the loop reuses the same numbers for every
        // entry.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "border border-solid border-steel-20 rounded-xl p-6 h-full");

        builder.OpenElement(2, "h2");
        builder.AddAttribute(3, "class", "mb-8");
        builder.AddContent(4, ActivityTileResources.RecentActivity);
        builder.CloseElement();
        builder.AddMarkupContent(5, "\n    ");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "container content-center");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "text-grey-50");

        // Null and empty mean different things here: null is shown as a failed request, while an
        // empty array is shown as no activity.
        if (ActivityData == null)
        {
            builder.OpenElement(10, "h3");
            builder.AddAttribute(11, "class", "col-start-1 col-end-9 pt-24 mx-auto text-center text-steel-60 activity-error-message");
            builder.AddContent(12, ActivityTileResources.ActivityRequestErroredMessage);
            builder.CloseElement();
        }
        else if (ActivityData.Length == 0)
        {
            builder.OpenElement(13, "h3");
            builder.AddAttribute(14, "class", "col-start-1 col-end-9 pt-24 mx-auto text-center text-steel-60 activity-empty-message");
            builder.AddContent(15, ActivityTileResources.NoActivityFound);
            builder.CloseElement();
        }
        else
        {
            foreach (var activity in ActivityData)
            {
                // Metadata is parsed afresh for each entry on every render. Malformed JSON makes
                // JsonNode.Parse throw.
                var metaData = activity.ActivityMetaData != null ? JsonNode.Parse(activity.ActivityMetaData) : null;
                // A status change with no old status, or whose old and new status match, is
                // skipped. The null-forgiving access assumes every ClaimAdvanced entry
                // carries metadata with "newStatus"; without it this line throws.
                var isUnchangedStatus = activity.Type == ActivityLogEvent.ClaimAdvanced
                    && (metaData!["oldStatus"] == null || (int)metaData["oldStatus"]! == (int)metaData["newStatus"]!);
                if (isUnchangedStatus)
                {
                    continue;
                }

                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "flex flex-row fs-exclude");

                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "mr-5 relative");
                builder.OpenComponent<ActivityTileTimeline>(20);
                builder.AddComponentParameter(21, nameof(ActivityTileTimeline.ActivityData), activity);
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(22, "\n                        ");

                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "w-full");
                builder.OpenComponent<ActivityTileText>(25);
                builder.AddComponentParameter(26, nameof(ActivityTileText.ActivityData), activity);
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();
            }

            // The button sits inside the non-empty branch, so it still appears when every entry
            // was skipped, but never for a null or empty array.
            if (_userType is UserType.PlatformAdmin or UserType.TenantAdmin)
            {
                builder.OpenElement(27, "div");
                builder.AddAttribute(28, "class", "w-12 flex items-center justify-center h-3/4");
                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "class", "h-full w-1 bg-steel-10");
                builder.OpenElement(31, "button");
                builder.AddAttribute(32, "id", "activity-show-more");
                builder.AddAttribute(33, "class", "eds-button w-max h-8 ml-16");
                // The callback is bound to this component, so Blazor re-renders the component
                // after the click is handled.
                builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ActivityListing));
                builder.AddContent(35, ActivityTileResources.ShowMore);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        // These closes pair with the three divs opened before the branch: the grey text wrapper,
        // the container and the outer card.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
