/*
 * Shows a yes-or-no confirmation by wrapping SaveDialog: Heading and Description become its body,
 * ConfirmAction is passed as its OnSave callback and CanSave is forwarded unchanged. The open
 * state lives in a private field rather than a parameter. The owner opens the dialog through a
 * component reference, and SaveDialog reports state changes back through EnabledChanged, which
 * writes that same field.
 */
using Enable.Design.Modal;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ClaimsManagement.Client.Features.Manage.Shared;

[Authorize]
public class ConfirmActionModal : ComponentBase
{
    [Parameter, EditorRequired] public string Heading { get; set; } = string.Empty;
    [Parameter, EditorRequired] public string Description { get; set; } = string.Empty;
    [Parameter, EditorRequired] public bool CanSave { get; set; }
    [Parameter, EditorRequired] public EventCallback ConfirmAction { get; set; }
    /// <summary>
    /// Set through a component reference rather than as a parameter, so a parent re-render does not
    /// reset it; setting it re-renders the dialog, since the parent's re-render passes unchanged
    /// parameters and does not.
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

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SaveDialog>(0);
        builder.AddComponentParameter(1, "OnSave", EventCallback.Factory.Create(this, ConfirmAction));
        builder.AddComponentParameter(2, "CanSave", CanSave);
        builder.AddComponentParameter(3, "Enabled", IsModalOpen);
        // Assigning through the IsModalOpen setter rather than the field makes this component
        // re-render, so the next Enabled value passed to SaveDialog matches the value it reported.
        builder.AddComponentParameter(4, "EnabledChanged", EventCallback.Factory.Create<bool>(this, value => IsModalOpen = value));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(6, "div");
            content.AddAttribute(7, "class", "p-6 bg-white rounded-t");
            content.OpenElement(8, "h2");
            content.AddContent(9, Heading);
            content.CloseElement();
            // Whitespace between the heading and the paragraph keeps the same spacing a markup
            // template would emit.
            content.AddMarkupContent(10, "\n        ");
            content.OpenElement(11, "p");
            content.AddContent(12, Description);
            content.CloseElement();
            content.CloseElement();
        }));
        builder.CloseComponent();
    }
}
