/*
 * Renders one icon button for an attachment card and forwards clicks to the parent's
 * OnActionClicked callback. Its icon and tooltip depend on Variant. For Hidable, two icons are
 * emitted and CSS classes decide which shows: the one matching the current Hidden state is visible
 * at rest, and the other appears on hover in its place. Deletable renders one fixed icon, while
 * ReadOnly renders an empty button, though AttachmentCard does not render this component for
 * ReadOnly. The tooltip comes from GetButtonHelpText, which switches on the same variant.
 */
using ClaimsManagement.Shared.Features.Manage.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;

namespace ClaimsManagement.Client.Features.Manage.Shared.Files.Card;

[Authorize]
public class AttachmentActionButton : ComponentBase
{
    /// <summary>
    /// For Hidable, picks which icon shows at rest and whether the tooltip offers unhide or hide.
    /// </summary>
    [Parameter] public bool Hidden { get; set; }
    [Parameter] public AttachmentCard.AttachmentCardVariant Variant { get; set; }
    /// <summary>
    /// This component does not know what the action does; the owner of this callback decides.
    /// </summary>
    [Parameter] public EventCallback OnActionClicked { get; set; }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "button");
        __builder.AddAttribute(1, "class", "group p-2 self-start text-steel-70 bg-transparent cursor-pointer");
        __builder.AddAttribute(2, "title", (object?)GetButtonHelpText());
        // Wraps the parent's callback so a click invokes it; nothing in this component reacts to
        // the click itself.
        __builder.AddAttribute(3, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnActionClicked));
        __builder.AddMarkupContent(4, "<span class=\"hidden group-hover:block group-hover:hidden\"></span>");
        switch (Variant)
        {
            case AttachmentCard.AttachmentCardVariant.Hidable:
                __builder.OpenElement(5, "svg");
                // With Hidden false this yields "block group-hover:hidden w-4 h-4": shown at rest,
                // hidden while the button (the group) is hovered.
                __builder.AddAttribute(6, "class", (Hidden ? "hidden" : "block") + " group-hover:" + (Hidden ? "block" : "hidden") + " w-4 h-4");
                __builder.AddAttribute(7, "xmlns", "http://www.w3.org/2000/svg");
                __builder.AddAttribute(8, "fill", "none");
                __builder.AddAttribute(9, "viewBox", "0 0 24 24");
                __builder.AddAttribute(10, "stroke-width", "1.5");
                __builder.AddAttribute(11, "stroke", "currentColor");
                __builder.AddMarkupContent(12, "<path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M2.036 12.322a1.012 1.012 0 0 1 0-.639C3.423 7.51 7.36 4.5 12 4.5c4.638 0 8.573 3.007 9.963 7.178.07.207.07.431 0 .639C20.577 16.49 16.64 19.5 12 19.5c-4.638 0-8.573-3.007-9.963-7.178Z\"></path>\n                <path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M15 12a3 3 0 1 1-6 0 3 3 0 0 1 6 0Z\"></path>");
                __builder.CloseElement();
                __builder.AddMarkupContent(13, "\n            ");
                __builder.OpenElement(14, "svg");
                // Mirrors the first icon's classes. With Hidden false it yields "hidden
                // group-hover:block w-4 h-4", so exactly one of the two icons is visible at any
                // time.
                __builder.AddAttribute(15, "class", (Hidden ? "block" : "hidden") + " group-hover:" + (Hidden ? "hidden" : "block") + " w-4 h-4");
                __builder.AddAttribute(16, "xmlns", "http://www.w3.org/2000/svg");
                __builder.AddAttribute(17, "fill", "none");
                __builder.AddAttribute(18, "viewBox", "0 0 24 24");
                __builder.AddAttribute(19, "stroke-width", "1.5");
                __builder.AddAttribute(20, "stroke", "currentColor");
                __builder.AddMarkupContent(21, "<path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M3.98 8.223A10.477 10.477 0 0 0 1.934 12C3.226 16.338 7.244 19.5 12 19.5c.993 0 1.953-.138 2.863-.395M6.228 6.228A10.451 10.451 0 0 1 12 4.5c4.756 0 8.773 3.162 10.065 7.498a10.522 10.522 0 0 1-4.293 5.774M6.228 6.228 3 3m3.228 3.228 3.65 3.65m7.894 7.894L21 21m-3.228-3.228-3.65-3.65m0 0a3 3 0 1 0-4.243-4.243m4.242 4.242L9.88 9.88\"></path>");
                __builder.CloseElement();
                break;
            case AttachmentCard.AttachmentCardVariant.Deletable:
                __builder.AddMarkupContent(22, "<svg class=\"w-4 h-4 group-hover:text-black\" xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"1.5\" stroke=\"currentColor\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M6 18 18 6M6 6l12 12\"></path></svg>");
                break;
        }
        __builder.CloseElement();
    }

    /// <summary>
    /// For Hidable, returns text for the action a click would take, so a hidden file reads as
    /// unhide. ReadOnly matches no case and falls through to an empty title.
    /// </summary>
    private string GetButtonHelpText()
    {
        switch (Variant)
        {
            case AttachmentCard.AttachmentCardVariant.Hidable:
                return Hidden
                    ? Languages.Features.ManageClaim.ClaimOrSettlementFiles.UnhideFile
                    : Languages.Features.ManageClaim.ClaimOrSettlementFiles.HideFile;
            case AttachmentCard.AttachmentCardVariant.Deletable:
                return Languages.Features.ManageClaim.ClaimOrSettlementFiles.DeleteFile;
        }

        return "";
    }
}
