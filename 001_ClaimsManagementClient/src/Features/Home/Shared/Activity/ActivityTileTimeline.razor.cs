using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ClaimsManagement.Client.Features.Home.Shared.Activity;

/// <summary>
/// The left-hand marker of one activity entry on the home tile: the acting person's avatar and a
/// connector line below it. ActivityTile renders the entry's ActivityTileText beside it.
/// </summary>
[Authorize]
public class ActivityTileTimeline : ComponentBase
{
    [Parameter] public ActivityData? ActivityData { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex");
        builder.OpenElement(2, "eds-avatar");
        builder.AddAttribute(3, "name", ActivityData!.Person);
        builder.AddAttribute(4, "alt", ActivityData.Person);
        builder.AddAttribute(5, "size", "medium");
        builder.CloseElement();
        builder.CloseElement();

        // The home tile has no last-entry id: the line is always drawn, and it runs on into the
        // "show more" line that ActivityTile draws below the entries.
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "w-12 flex items-center justify-center h-full");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "h-full w-1 bg-steel-10 pointer-events-none");
        builder.CloseElement();
        builder.CloseElement();
    }
}
