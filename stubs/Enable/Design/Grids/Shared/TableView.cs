// Stand-in for the table the design system's Listing and Grid draw: search box, toolbar, sortable headers, row selection, row click.
using System.Globalization;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Enable.Design.Grids.Shared;

/// <summary>One column as its ListingColumn or Column component last described it.</summary>
internal sealed class ColumnSpec<TItem>
{
    private Expression<Func<TItem, object>>? _field;
    private Func<TItem, object>? _get;

    public string? Title, DateFormat, Class, HeaderClass;
    public Alignment Alignment;
    public RenderFragment<TItem>? Template;

    public void Update(Expression<Func<TItem, object>>? field, string? title, Alignment alignment, string? dateFormat,
        RenderFragment<TItem>? template, string? cssClass, string? headerClass)
    {
        if (!ReferenceEquals(field, _field))
        {
            _field = field;
            _get = field?.Compile();
        }

        (Title, Alignment, DateFormat, Template, Class, HeaderClass) = (title, alignment, dateFormat, template, cssClass, headerClass);
    }

    public object? Value(TItem item) => _get?.Invoke(item);

    public string? Text(TItem item) => Value(item) switch
    {
        IFormattable date when DateFormat is not null && date is DateOnly or DateTime or DateTimeOffset
            => date.ToString(DateFormat, CultureInfo.CurrentCulture),
        var value => value?.ToString()
    };

    public static int Compare(object? a, object? b) =>
        a is IComparable comparable && b is not null && a.GetType() == b.GetType()
            ? comparable.CompareTo(b)
            : string.Compare(a?.ToString(), b?.ToString(), StringComparison.CurrentCultureIgnoreCase);
}

/// <summary>Renders its child content when it renders; placed after the columns so it sees their latest parameters.</summary>
internal sealed class Defer : ComponentBase
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, ChildContent);
}

internal static class TableParameters
{
    /// <summary>
    /// Splits the parameters given to Listing or Grid: all of them go on to the table, the ones the wrapper's own
    /// properties can take stay with the wrapper. Razor hands OnRowClick and SelectedItemsChanged over as Action
    /// delegates, hand-written render code as EventCallbacks; the table always gets EventCallbacks.
    /// </summary>
    public static Dictionary<string, object?> Split<TItem>(ParameterView parameters, out Dictionary<string, object?> own)
    {
        var all = parameters.ToDictionary().ToDictionary(p => p.Key, p => (object?)p.Value, StringComparer.OrdinalIgnoreCase);
        own = new Dictionary<string, object?>(all, StringComparer.OrdinalIgnoreCase);
        ToEventCallback<TItem>(all, own, "OnRowClick");
        ToEventCallback<List<TItem>>(all, own, "SelectedItemsChanged");
        return all;
    }

    private static void ToEventCallback<T>(Dictionary<string, object?> all, Dictionary<string, object?> own, string name)
    {
        if (!all.TryGetValue(name, out var value))
        {
            return;
        }

        own.Remove(name);
        all[name] = value is Action<T> action ? new EventCallback<T>(action.Target as IHandleEvent, action) : value;
    }
}

internal sealed class TableView<TItem> : ComponentBase
{
    private readonly List<ColumnSpec<TItem>> _columns = [];
    private List<TItem> _selected = [];
    private List<TItem>? _selectedParameter;
    private int _sortColumn = -1;
    private bool _sortDescending;

    [Parameter] public ICollection<TItem>? Items { get; set; }
    [Parameter] public string? TableClass { get; set; }
    [Parameter] public bool Sortable { get; set; }
    [Parameter] public EventCallback<TItem> OnRowClick { get; set; }
    [Parameter] public string? SearchTerm { get; set; }
    [Parameter] public EventCallback<string> SearchTermChanged { get; set; }
    [Parameter] public bool SelectableRows { get; set; }
    [Parameter] public bool SingleSelectRow { get; set; }
    [Parameter] public List<TItem>? SelectedItems { get; set; }
    [Parameter] public EventCallback<List<TItem>> SelectedItemsChanged { get; set; }
    [Parameter] public string? DivContainingTableClass { get; set; }
    [Parameter] public string? NoItemsText { get; set; }
    [Parameter] public bool LeftAlignSelectedCount { get; set; }
    [Parameter] public RenderFragment? Actions { get; set; }
    [Parameter] public RenderFragment? BulkActions { get; set; }
    [Parameter] public RenderFragment? Columns { get; set; }

    private bool Selectable => SelectableRows || SingleSelectRow;

    public void AddColumn(ColumnSpec<TItem> column) => _columns.Add(column);

    public void RemoveColumn(ColumnSpec<TItem> column) => _columns.Remove(column);

    protected override void OnParametersSet()
    {
        // Without a SelectedItems from the parent, the table keeps its own selection.
        if (SelectedItems is not null && !ReferenceEquals(SelectedItems, _selectedParameter))
        {
            _selectedParameter = SelectedItems;
            _selected = SelectedItems.ToList();
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", DivContainingTableClass);
        if (SearchTermChanged.HasDelegate || Actions is not null)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "listing-toolbar");
            builder.AddAttribute(4, "style", "display:flex;justify-content:space-between;gap:1rem;margin-bottom:.5rem");
            if (SearchTermChanged.HasDelegate)
            {
                builder.OpenElement(5, "input");
                builder.AddAttribute(6, "type", "search");
                builder.AddAttribute(7, "class", "eds-input listing-search");
                builder.AddAttribute(8, "placeholder", "Search");
                builder.AddAttribute(9, "aria-label", "Search");
                builder.AddAttribute(10, "value", SearchTerm);
                builder.AddAttribute(11, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SearchTermChanged.InvokeAsync(e.Value?.ToString() ?? string.Empty)));
                builder.CloseElement();
            }

            builder.AddContent(12, Actions);
            builder.CloseElement();
        }

        if (Selectable && _selected.Count > 0)
        {
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "listing-selected");
            builder.AddAttribute(15, "style", $"display:flex;gap:1rem;align-items:center;justify-content:{(LeftAlignSelectedCount ? "flex-start" : "flex-end")}");
            builder.OpenElement(16, "span");
            builder.AddContent(17, $"{_selected.Count} selected");
            builder.CloseElement();
            builder.AddContent(18, BulkActions);
            builder.CloseElement();
        }

        builder.OpenComponent<CascadingValue<TableView<TItem>>>(19);
        builder.AddComponentParameter(20, "Value", this);
        builder.AddComponentParameter(21, "IsFixed", true);
        builder.AddComponentParameter(22, "ChildContent", Columns);
        builder.CloseComponent();
        builder.OpenComponent<Defer>(23);
        builder.AddComponentParameter(24, "ChildContent", (RenderFragment)RenderTable);
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void RenderTable(RenderTreeBuilder builder)
    {
        var items = Sorted();
        builder.OpenElement(0, "table");
        builder.AddAttribute(1, "class", TableClass);
        builder.OpenElement(2, "thead");
        builder.OpenElement(3, "tr");
        if (Selectable)
        {
            builder.OpenElement(4, "th");
            if (!SingleSelectRow && items.Count > 0)
            {
                builder.OpenElement(5, "input");
                builder.AddAttribute(6, "type", "checkbox");
                builder.AddAttribute(7, "aria-label", "Select all");
                builder.AddAttribute(8, "checked", items.All(IsSelected));
                builder.AddAttribute(9, "onchange", EventCallback.Factory.Create(this, () => SelectAll(items)));
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        for (var i = 0; i < _columns.Count; i++)
        {
            var index = i;
            var column = _columns[i];
            builder.OpenElement(10, "th");
            builder.AddAttribute(11, "class", column.HeaderClass);
            builder.AddAttribute(12, "style", $"text-align:{column.Alignment.ToString().ToLowerInvariant()}{(Sortable ? ";cursor:pointer" : "")}");
            if (Sortable)
            {
                builder.AddAttribute(13, "onclick", EventCallback.Factory.Create(this, () => SortBy(index)));
                builder.AddAttribute(14, "aria-sort", index != _sortColumn ? "none" : _sortDescending ? "descending" : "ascending");
            }

            builder.AddContent(15, column.Title);
            builder.AddContent(16, index != _sortColumn ? "" : _sortDescending ? " ▼" : " ▲");
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(17, "tbody");
        if (items.Count == 0)
        {
            builder.OpenElement(18, "tr");
            builder.OpenElement(19, "td");
            builder.AddAttribute(20, "colspan", _columns.Count + (Selectable ? 1 : 0));
            builder.AddContent(21, NoItemsText ?? "No items");
            builder.CloseElement();
            builder.CloseElement();
        }

        foreach (var item in items)
        {
            builder.OpenElement(22, "tr");
            builder.AddAttribute(23, "class", IsSelected(item) ? "selected" : null);
            if (OnRowClick.HasDelegate)
            {
                builder.AddAttribute(24, "style", "cursor:pointer");
                builder.AddAttribute(25, "onclick", EventCallback.Factory.Create(this, () => OnRowClick.InvokeAsync(item)));
            }

            if (Selectable)
            {
                builder.OpenElement(26, "td");
                builder.OpenElement(27, "input");
                builder.AddAttribute(28, "type", SingleSelectRow ? "radio" : "checkbox");
                builder.AddAttribute(29, "aria-label", "Select row");
                builder.AddAttribute(30, "checked", IsSelected(item));
                builder.AddAttribute(31, "onchange", EventCallback.Factory.Create(this, () => Toggle(item)));
                builder.AddEventStopPropagationAttribute(32, "onclick", true);
                builder.CloseElement();
                builder.CloseElement();
            }

            foreach (var column in _columns)
            {
                builder.OpenElement(33, "td");
                builder.AddAttribute(34, "class", column.Class);
                builder.AddAttribute(35, "style", $"text-align:{column.Alignment.ToString().ToLowerInvariant()}");
                if (column.Template is not null)
                {
                    builder.AddContent(36, column.Template(item));
                }
                else
                {
                    builder.AddContent(37, column.Text(item));
                }

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    private List<TItem> Sorted()
    {
        var items = Items?.ToList() ?? [];
        if (_sortColumn >= 0 && _sortColumn < _columns.Count)
        {
            var column = _columns[_sortColumn];
            items.Sort((a, b) => (_sortDescending ? -1 : 1) * ColumnSpec<TItem>.Compare(column.Value(a), column.Value(b)));
        }

        return items;
    }

    private void SortBy(int column)
    {
        _sortDescending = column == _sortColumn && !_sortDescending;
        _sortColumn = column;
    }

    private bool IsSelected(TItem item) => _selected.Contains(item);

    private Task Toggle(TItem item)
    {
        if (SingleSelectRow)
        {
            _selected = [item];
        }
        else if (!_selected.Remove(item))
        {
            _selected.Add(item);
        }

        return SelectionChanged();
    }

    private Task SelectAll(List<TItem> items)
    {
        if (items.All(IsSelected))
        {
            _selected.RemoveAll(items.Contains);
        }
        else
        {
            _selected.AddRange(items.Where(i => !IsSelected(i)));
        }

        return SelectionChanged();
    }

    private Task SelectionChanged()
    {
        // A new list each time, kept as the current SelectedItems, so a parent that binds it does not reset the selection.
        _selected = [.. _selected];
        _selectedParameter = _selected;
        return SelectedItemsChanged.InvokeAsync(_selected);
    }
}
