/*
 * Renders the file's type and size and, unless HideDate is set, the date it was generated or
 * requested. Whether GeneratedAt has a value decides both parts. Without it, the type and size are
 * replaced by a pulsing Pending label, and the date shown is RequestedAt, labelled "Requested on".
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;

namespace ClaimsManagement.Client.Features.Manage.Shared.Files.Card;

[Authorize]
public class AttachmentMetadata : ComponentBase
{
    [Parameter, EditorRequired] public string FileType { get; set; } = string.Empty;
    /// <summary>
    /// A missing size is formatted as zero.
    /// </summary>
    [Parameter, EditorRequired] public long? SizeInBytes { get; set; } = 0;
    [Parameter, EditorRequired] public DateTimeOffset RequestedAt { get; set; }
    [Parameter, EditorRequired] public DateTimeOffset? GeneratedAt { get; set; }
    [Parameter, EditorRequired] public bool HideDate { get; set; }

    /// <summary>
    /// Prefers GeneratedAt and falls back to RequestedAt, matching the Generated/Requested label
    /// chosen in the render.
    /// </summary>
    private string GetMostRelevantTimestamp(string format)
    {
        if (!GeneratedAt.HasValue)
        {
            return RequestedAt.ToString(format);
        }

        return GeneratedAt.Value.ToString(format);
    }

    /// <summary>
    /// Picks the largest binary unit the value reaches and shows up to two decimals. For example,
    /// 1536 gives "1.5 KB", 1048576 gives "1 MB", and 1023 gives "1023 bytes".
    /// </summary>
    private static string FormatBytes(long bytes)
    {
        string formatted;
        if (bytes >= (1024 * 1024 * 1024))
        {
            formatted = $"{bytes / (1024.0 * 1024.0 * 1024.0):0.##} GB";
        }
        else if (bytes >= (1024 * 1024))
        {
            formatted = $"{bytes / (1024.0 * 1024.0):0.##} MB";
        }
        else if (bytes >= 1024)
        {
            formatted = $"{bytes / 1024.0:0.##} KB";
        }
        else
        {
            formatted = $"{bytes} bytes";
        }

        return formatted;
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "flex justify-between gap-4 pr-2");
        __builder.OpenElement(2, "p");
        __builder.AddAttribute(3, "class", "text-xs");
        if (!GeneratedAt.HasValue)
        {
            __builder.AddMarkupContent(4, "<span class=\"animate-pulse\">Pending</span>");
        }
        else
        {
            __builder.OpenElement(5, "span");
            __builder.AddContent(6, FileType);
            __builder.AddContent(7, ", ");
            // A generated file with no recorded size shows "0 bytes".
            __builder.AddContent(8, FormatBytes(SizeInBytes.GetValueOrDefault()));
            __builder.CloseElement();
        }

        __builder.CloseElement();
        if (!HideDate)
        {
            __builder.OpenElement(9, "p");
            __builder.AddAttribute(10, "class", "text-xs");
            __builder.OpenElement(11, "span");
            __builder.AddContent(12, GeneratedAt.HasValue ? "Generated" : "Requested");
            __builder.AddContent(13, " on");
            __builder.CloseElement();
            __builder.AddMarkupContent(14, "\n            ");
            __builder.OpenElement(15, "span");
            // The tooltip carries the full timestamp with time and offset, while the visible text
            // shows only the date.
            __builder.AddAttribute(16, "title", (object?)GetMostRelevantTimestamp("yyyy-MM-dd HH:mm:ss zzz"));
            __builder.AddContent(17, GetMostRelevantTimestamp("yyyy-MM-dd"));
            __builder.CloseElement();
            __builder.CloseElement();
        }

        __builder.CloseElement();
    }
}
