// Stand-in for Enable.Design.Grids.Grid.Column: one column of a Grid (value from Field, header Title, optional cell template).
using System.Linq.Expressions;
using Enable.Design.Grids.Shared;
using Microsoft.AspNetCore.Components;

namespace Enable.Design.Grids.Grid;

public class Column<TItem> : ComponentBase, IDisposable
{
    private readonly ColumnSpec<TItem> _column = new();

    [CascadingParameter] private TableView<TItem>? Table { get; set; }

    [Parameter] public Expression<Func<TItem, object>>? Field { get; set; }
    [Parameter] public string? Title { get; set; }
    [Parameter] public Alignment Alignment { get; set; }
    [Parameter] public string? DateFormat { get; set; }
    [Parameter] public string? HeaderClass { get; set; }
    [Parameter] public RenderFragment<TItem>? ChildContent { get; set; }
    [Parameter] public string? Class { get; set; }

    protected override void OnInitialized() => Table?.AddColumn(_column);

    protected override void OnParametersSet() => _column.Update(Field, Title, Alignment, DateFormat, ChildContent, Class, HeaderClass);

    public void Dispose() => Table?.RemoveColumn(_column);
}
