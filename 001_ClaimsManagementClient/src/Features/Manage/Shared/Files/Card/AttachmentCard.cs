/*
 * Renders one attachment as a card with a coloured side bar, an icon button, the file name
 * (AttachmentDetails), an optional action button (AttachmentActionButton), and type, size and date
 * (AttachmentMetadata). Clicks on the icon and on the name both go through HandleFileClicked,
 * which refuses pending attachments, before reaching the parent's OnFileClicked. The action button
 * appears only for the Hidable and Deletable variants. HandleActionClicked checks the variant
 * again before invoking OnActionClicked. The card keeps no state beyond its parameters, and every
 * render reads straight from Attachment.
 */
using ClaimsManagement.Shared.Features.Manage.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;

namespace ClaimsManagement.Client.Features.Manage.Shared.Files.Card;

[Authorize]
public class AttachmentCard : ComponentBase
{
    /// <summary>
    /// Assumed non-null: the render, FileType and both click handlers dereference it without a
    /// check.
    /// </summary>
    [Parameter, EditorRequired] public Attachment Attachment { get; set; } = null!;
    [Parameter] public AttachmentCardVariant Variant { get; set; }
    /// <summary>
    /// Primary gives a green bar; any other value gives the teal one.
    /// </summary>
    [Parameter] public AttachmentCardBarColor BarColor { get; set; }
    /// <summary>
    /// Passed through to AttachmentMetadata, which then leaves out its Generated/Requested date
    /// line.
    /// </summary>
    [Parameter] public bool HideDate { get; set; }
    [Parameter] public EventCallback OnFileClicked { get; set; }
    [Parameter] public EventCallback OnActionClicked { get; set; }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "flex bg-brand-background-secondary rounded overflow-hidden shadow");
        __builder.OpenElement(2, "div");
        // The bar is a 4-pixel-wide strip whose only content is its background colour.
        __builder.AddAttribute(3, "class", (BarColor == AttachmentCardBarColor.Primary ? "bg-brand-green" : "bg-teal-30") + " w-[4px]");
        __builder.CloseElement();
        __builder.AddMarkupContent(4, "\n    ");
        __builder.OpenElement(5, "button");
        // A pending attachment keeps a clickable button but shows a not-allowed cursor;
        // HandleFileClicked is what actually ignores the click.
        __builder.AddAttribute(6, "class", "p-4 bg-transparent " + (Attachment.IsPending() ? "cursor-not-allowed" : "cursor-pointer"));
        // Uses the same guarded handler as the file name, so both ways of opening the file enforce
        // the pending check.
        __builder.AddAttribute(7, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (Func<Task>)HandleFileClicked));
        __builder.AddAttribute(8, "title", "Download file");
        __builder.AddMarkupContent(9, "<svg width=\"35\" height=\"43\" viewBox=\"0 0 35 43\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><path fill-rule=\"evenodd\" clip-rule=\"evenodd\" d=\"M33.3438 38.9884C33.3438 40.4727 32.2524 41.6759 30.9062 41.6759H4.09375C2.74756 41.6759 1.65625 40.4727 1.65625 38.9884V4.0509C1.65625 2.56664 2.74756 1.3634 4.09375 1.3634H21.3659C22.0119 1.36356 22.6314 1.64645 23.0884 2.14994L32.6304 12.6706C33.087 13.1744 33.3436 13.8575 33.3438 14.5698V38.9884Z\" stroke=\"black\" stroke-width=\"1.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\"></path>\n            <path d=\"M33.3438 14.8009H23.5938C22.2476 14.8009 21.1562 13.5977 21.1562 12.1134V1.3634\" stroke=\"black\" stroke-width=\"1.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\"></path></svg>");
        __builder.CloseElement();
        __builder.AddMarkupContent(10, "\n    ");
        __builder.OpenElement(11, "div");
        __builder.AddAttribute(12, "class", "flex flex-col gap-1 max-w-[22rem]");
        __builder.OpenElement(13, "div");
        __builder.AddAttribute(14, "class", "flex justify-between");
        __builder.OpenComponent<ClaimsManagement.Client.Features.Manage.Shared.Files.Card.AttachmentDetails>(15);
        __builder.AddComponentParameter(16, "AttachmentName", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(Attachment.Name));
        // Lets AttachmentDetails render the name as plain, unclickable text while the file is
        // pending.
        __builder.AddComponentParameter(17, "Pending", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(Attachment.IsPending()));
        __builder.AddComponentParameter(18, "OnFileClicked", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, (Func<Task>)HandleFileClicked)));
        __builder.CloseComponent();
        // ReadOnly cards get no action button at all.
        if (Variant != AttachmentCardVariant.ReadOnly)
        {
            __builder.OpenComponent<ClaimsManagement.Client.Features.Manage.Shared.Files.Card.AttachmentActionButton>(19);
            __builder.AddComponentParameter(20, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<ClaimsManagement.Client.Features.Manage.Shared.Files.Card.AttachmentCard.AttachmentCardVariant>(Variant));
            // Takes the attachment's own Hidden flag rather than a card parameter, so the icon and
            // tooltip follow the data.
            __builder.AddComponentParameter(21, "Hidden", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(Attachment.Hidden));
            // Routes the button's click through HandleActionClicked instead of straight to
            // OnActionClicked.
            __builder.AddComponentParameter(22, "OnActionClicked", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, (Func<Task>)HandleActionClicked)));
            __builder.CloseComponent();
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(23, "\n        ");
        __builder.OpenComponent<ClaimsManagement.Client.Features.Manage.Shared.Files.Card.AttachmentMetadata>(24);
        // Derived from the file name, e.g. "report.pdf" gives "PDF".
        __builder.AddComponentParameter(25, "FileType", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(FileType));
        __builder.AddComponentParameter(26, "SizeInBytes", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Int64>>(Attachment.SizeInBytes));
        __builder.AddComponentParameter(27, "RequestedAt", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.DateTimeOffset>(Attachment.RequestedAt));
        __builder.AddComponentParameter(28, "GeneratedAt", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.DateTimeOffset>>(Attachment.GeneratedAt));
        __builder.AddComponentParameter(29, "HideDate", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(HideDate));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.CloseElement();
    }

    /// <summary>
    /// Opening a file is blocked for attachments still pending, whatever the variant; only
    /// otherwise does the parent callback run.
    /// </summary>
    public async Task HandleFileClicked()
    {
        if (Attachment.IsPending())
        {
            return;
        }

        await OnFileClicked.InvokeAsync();
    }

    public async Task HandleActionClicked()
    {
        // Repeats the render-time ReadOnly check, so a direct call to this public method on a
        // read-only card does nothing.
        if (Variant != AttachmentCardVariant.ReadOnly)
        {
            await OnActionClicked.InvokeAsync();
        }
    }

    /// <summary>
    /// Path.GetExtension("scan.final.pdf") gives ".pdf", which becomes ".PDF" and then "PDF". A
    /// name without an extension gives an empty string.
    /// </summary>
    private string FileType => Path.GetExtension(Attachment.Name).ToUpper().Replace(".", "");

    /// <summary>
    /// Selects the colour of the card's side bar.
    /// </summary>
    public enum AttachmentCardBarColor
    {
        Primary,
        Secondary
    }

    /// <summary>
    /// ReadOnly hides the action button. Hidable and Deletable only change the button's icon and
    /// tooltip; the OnActionClicked handler decides what the action does.
    /// </summary>
    public enum AttachmentCardVariant
    {
        ReadOnly,
        Hidable,
        Deletable
    }

    private string GetActionButtonHelpText()
    {
        switch (Variant)
        {
            case AttachmentCardVariant.Hidable:
                return Attachment.Hidden
                    ? Languages.Features.ManageClaim.ClaimOrSettlementFiles.UnhideFile
                    : Languages.Features.ManageClaim.ClaimOrSettlementFiles.HideFile;
            case AttachmentCardVariant.Deletable:
                return Languages.Features.ManageClaim.ClaimOrSettlementFiles.DeleteFile;
        }

        return "";
    }
}
