/*
 * Shows the attachment's file name: plain text while the file is pending, otherwise a button that
 * forwards clicks to OnFileClicked. Both forms put the full name in the title, so a name cut off
 * by the ellipsis styling can still be read on hover.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;

namespace ClaimsManagement.Client.Features.Manage.Shared.Files.Card;

[Authorize]
public class AttachmentDetails : ComponentBase
{
    /// <summary>
    /// Rendered both as visible text and as the tooltip.
    /// </summary>
    [Parameter, EditorRequired] public string AttachmentName { get; set; } = null!;
    [Parameter] public bool Pending { get; set; }
    [Parameter] public EventCallback OnFileClicked { get; set; }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Because of the early return, the pending form never gets a click handler, so no click
        // can reach the callback.
        if (Pending)
        {
            __builder.OpenElement(0, "p");
            __builder.AddAttribute(1, "class", "min-h-[36px] p-0 pr-4 pt-4 text-black font-strong overflow-hidden whitespace-nowrap text-ellipsis cursor-not-allowed");
            __builder.AddAttribute(2, "title", (object?)AttachmentName);
            __builder.AddContent(3, AttachmentName);
            __builder.CloseElement();
            return;
        }

        __builder.OpenElement(4, "button");
        __builder.AddAttribute(5, "class", "min-h-[36px] p-0 pr-4 pt-4 bg-transparent text-black text-left font-strong overflow-hidden whitespace-nowrap text-ellipsis cursor-pointer hover:underline");
        __builder.AddAttribute(6, "title", (object?)AttachmentName);
        __builder.AddAttribute(7, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnFileClicked));
        __builder.AddContent(8, AttachmentName);
        __builder.CloseElement();
    }
}
