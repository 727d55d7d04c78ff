// Stand-in for Enable.Design.Grids.Grid.Grid: a table with sortable headers, row selection with a bulk-action bar, a toolbar and row click.
using Enable.Design.Grids.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Enable.Design.Grids.Grid;

[CascadingTypeParameter(nameof(TItem))]
public class Grid<TItem> : ComponentBase
{
    private Dictionary<string, object?> _parameters = [];

    [Parameter] public ICollection<TItem>? Items { get; set; }
    [Parameter] public string? TableClass { get; set; }
    [Parameter] public bool Sortable { get; set; }
    /// <summary>Raised with the clicked row. Hand-written render code may pass an EventCallback&lt;TItem&gt; instead.</summary>
    [Parameter] public Action<TItem>? OnRowClick { get; set; }
    [Parameter] public bool SelectableRows { get; set; }
    [Parameter] public List<TItem>? SelectedItems { get; set; }
    /// <summary>Raised with the selected rows. Hand-written render code may pass an EventCallback&lt;List&lt;TItem&gt;&gt; instead.</summary>
    [Parameter] public Action<List<TItem>>? SelectedItemsChanged { get; set; }
    [Parameter] public RenderFragment? Actions { get; set; }
    [Parameter] public RenderFragment? BulkActions { get; set; }
    [Parameter] public RenderFragment? Columns { get; set; }

    public override Task SetParametersAsync(ParameterView parameters)
    {
        _parameters = TableParameters.Split<TItem>(parameters, out var own);
        return base.SetParametersAsync(ParameterView.FromDictionary(own));
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TableView<TItem>>(0);
        builder.AddMultipleAttributes(1, _parameters!);
        builder.CloseComponent();
    }
}
