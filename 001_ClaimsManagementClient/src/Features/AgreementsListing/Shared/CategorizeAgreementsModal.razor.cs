/*
 * Builds, in code rather than markup, a dialog for categorizing agreements by wrapping a
 * SaveDialog component. The parent supplies the heading, description, category options and CanSave
 * flag, and opens or closes the dialog through the public IsModalOpen field, which the dialog also
 * writes back. A SingleSelectFilter reports the picked option to HandleCategorySelected, which
 * stores its name. Saving then passes that stored name to the parent's ConfirmAction.
 */
using Enable.Design.Filters;
using Enable.Design.Modal;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ClaimsManagement.Client.Features.AgreementsListing.Shared;

[Authorize]
public class CategorizeAgreementsModal : ComponentBase
{
    private SingleSelectFilter? _categoryFilter;
    /// <summary>
    /// Starts empty, so saving before any pick, or when no categories exist, sends an empty string
    /// to ConfirmAction.
    /// </summary>
    private string _selectedCategory = string.Empty;

    [Parameter, EditorRequired]
    public string Heading { get; set; } = string.Empty;

    [Parameter, EditorRequired]
    public string Description { get; set; } = string.Empty;

    [Parameter, EditorRequired]
    public SingleSelectFilter.FilterRecord[] Categories { get; set; } = [];

    [Parameter, EditorRequired]
    public EventCallback<string> ConfirmAction { get; set; }

    [Parameter, EditorRequired]
    public bool CanSave { get; set; }

    /// <summary>
    /// Read on every render as the dialog's Enabled value and written back through EnabledChanged,
    /// so the parent and the dialog share open/closed state.
    /// </summary>
    public bool IsModalOpen = false;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals so Blazor's diffing can match frames between
        // renders.
        builder.OpenComponent<SaveDialog>(0);
        builder.AddComponentParameter(1, "OnSave", EventCallback.Factory.Create(this, ConfirmCategorize));
        builder.AddComponentParameter(2, "CanSave", CanSave);
        builder.AddComponentParameter(3, "Enabled", IsModalOpen);
        // Using this as receiver makes ComponentBase re-render after the change, so the new
        // IsModalOpen flows back into Enabled.
        builder.AddComponentParameter(4, "EnabledChanged", EventCallback.Factory.Create<bool>(this, value => IsModalOpen = value));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)BuildDialogContent);
        builder.CloseComponent();
    }

    private void BuildDialogContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "p-6 bg-white rounded-t");

        builder.OpenElement(8, "h2");
        builder.AddContent(9, Heading);
        builder.CloseElement();

        builder.OpenElement(11, "p");
        builder.AddAttribute(12, "class", "mb-4");
        builder.AddContent(13, Description);
        builder.CloseElement();

        // With no options, a message replaces the filter and no selection can be made.
        if (Categories.Length != 0)
        {
            builder.OpenComponent<SingleSelectFilter>(14);
            builder.AddComponentParameter(15, "Label", Languages.General.General.Category);
            builder.AddComponentParameter(16, "FilterClosed", EventCallback.Factory.Create<SingleSelectFilter.FilterRecord>(this, HandleCategorySelected));
            builder.AddComponentParameter(17, "Options", Categories);
            builder.AddComponentReferenceCapture(18, component => _categoryFilter = (SingleSelectFilter)component);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(19, "p");
            builder.AddContent(20, Languages.Features.AgreementsListing.AgreementsListing.NoCategories);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
     
    private void HandleCategorySelected(SingleSelectFilter.FilterRecord category)
    {
        _selectedCategory = category.Name;
    }

    private async Task ConfirmCategorize()
    {
        await ConfirmAction.InvokeAsync(_selectedCategory);
    }
}
