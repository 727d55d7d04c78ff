using ClaimsManagement.Client.Features.Permissions;
using ClaimsManagement.Shared.Features.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace ClaimsManagement.Client.Features.Manage.Shared.Activity;

/// <summary>
/// The ActivityTile component is used to display a list of activities for a given entity.
/// </summary>
[Authorize]
public partial class ActivityTile
{
    private Guid? _lastActivityId;

    /// <summary>
    /// Parameter for the activity data that populates the activity tile list.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public ActivityData[] ActivityData { get; set; }

    /// <summary>
    /// Parameter for the TenantIdentifier from the entity type.
    /// This is used to navigate the user onto the Activity view, showing the full list of activity.
    /// </summary>
    [Parameter]
    public string TenantIdentifier { get; set; }

    protected override void OnParametersSet()
    {
        if (ActivityData != null && ActivityData.Length != 0)
        {
            // Only the last entry's id is kept, so the timeline can stop its connector line at the
            // final item. With an empty or null array the previous value is left as it was.
            _lastActivityId = ActivityData.Last().Id;
        }
    }

    private void ActivityListing()
    {
        // The tenant segment comes first, so "acme" leads to "/acme/activity-listing". A null
        // TenantIdentifier produces "//activity-listing".
        NavManager.NavigateTo($"/{TenantIdentifier}/activity-listing");
    }

    [Inject]
    private IPermissionsService PermissionsService { get; set; }

    [Inject]
    private NavigationManager NavManager { get; set; }
}
