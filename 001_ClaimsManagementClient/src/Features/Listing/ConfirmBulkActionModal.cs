using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ClaimsManagement.Client.Features.Listing;

/// <summary>
/// Confirmation dialog for bulk actions, built by hand on a SaveDialog. The parent calls
/// ConfirmAction only after the user confirms, and opens the dialog by setting IsModalOpen.
/// </summary>
[Authorize]
public class ConfirmBulkActionModal : ComponentBase
{

    [Parameter, EditorRequired]
    public EventCallback ConfirmAction { get; set; }

    /// <summary>
    /// Set through a component reference rather than as a parameter, so a re-render of the parent
    /// does not overwrite it; setting it re-renders the dialog, since the parent's re-render passes
    /// unchanged parameters and does not. It is also kept in sync when the dialog closes itself.
    /// </summary>
    public bool IsModalOpen
    {
        get => _isModalOpen;
        set
        {
            _isModalOpen = value;
            StateHasChanged();
        }
    }

    private bool _isModalOpen = false;

    [Parameter, EditorRequired]
    public bool CanSave { get; set; }
    [Parameter, EditorRequired]
    public string Heading { get; set; } = string.Empty;
    [Parameter, EditorRequired]
    public string Description { get; set; } = string.Empty;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers must stay fixed per call site so Blazor's diff can match frames between
        // renders; renumbering breaks incremental updates.
        builder.OpenComponent<Enable.Design.Modal.SaveDialog>(0);
        builder.AddComponentParameter(1, "OnSave", EventCallback.Factory.Create(this, ConfirmAction));
        builder.AddComponentParameter(2, "CanSave", CanSave);
        builder.AddComponentParameter(3, "Enabled", IsModalOpen);
        // Writes the dialog's own open or close back into IsModalOpen so the next render does not
        // reopen a dialog the user dismissed.
        builder.AddComponentParameter(4, "EnabledChanged", EventCallback.Factory.Create<bool>(this, (bool value) => { IsModalOpen = value; }));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(6, "div");
            content.AddAttribute(7, "class", "p-6 bg-white rounded-t");
            content.OpenElement(8, "h2");
            content.AddContent(9, Heading);
            content.CloseElement();
            content.AddMarkupContent(10, "\n        ");
            content.OpenElement(11, "p");
            content.AddContent(12, Description);
            content.CloseElement();
            content.CloseElement();
        }));
        builder.CloseComponent();
    }

}
