using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace ClaimsManagement.Client.Features.Manage.Shared.Activity;

/// <summary>
/// The left-hand marker of one activity entry: the acting person's avatar, and a connector line
/// down to the next entry. ActivityTile renders the entry's ActivityTileText beside it.
/// </summary>
[Authorize]
public partial class ActivityTileTimeline
{
    /// <summary>
    /// Null means no entry is the last one, so every entry draws the connector line down to the
    /// next avatar.
    /// </summary>
    [Parameter]
    public Guid? LastActivityId { get; set; }

    [Parameter]
    public ActivityData ActivityData { get; set; } = null!;
}
