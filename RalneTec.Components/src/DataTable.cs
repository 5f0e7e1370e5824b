using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RalneTec.ComponentModels;
using RalneTec.Components;

namespace RalneTec.Components;

/// <summary>
/// A list of rows, rendered through an items control that reuses each row's view across updates, with an
/// optional trailing row for loading more.
/// </summary>
public sealed class DataTable : Decorator
{
    /// <summary>A constant width for every timestamp cell.</summary>
    public const double TimestampWidth = 84;

    /// <summary>A constant gap between columns.</summary>
    public const double ColumnSpacing = 10;

    /// <summary>The title of the block-and-purge action.</summary>
    public const string BlockMenuTitle = "Block and purge…";

    /// <summary>The rows to show; each change updates the rendered list.</summary>
    public static readonly DependencyProperty RowsProperty =
        DependencyProperty.Register(nameof(Rows), typeof(IReadOnlyList<TableRow>), typeof(DataTable),
            new PropertyMetadata(Array.Empty<TableRow>(), (element, _) => ((DataTable)element).Update()));

    /// <summary>What loads more rows; when set, a trailing load-more row follows the rows.</summary>
    public static readonly DependencyProperty OnLoadMoreProperty =
        DependencyProperty.Register(nameof(OnLoadMore), typeof(Action), typeof(DataTable),
            new PropertyMetadata(null, (element, _) => ((DataTable)element).Update()));

    /// <summary>
    /// The leading NUL keeps this key from colliding with ordinary row ids.
    /// </summary>
    private const string LoadMoreKey = "\0load-more";

    /// <summary>The enclosing scroll view's bottom content inset, read when this view loads; the last row
    /// carries it.</summary>
    private double bottomMargin;

    private readonly ItemsControl itemsControl = new();

    /// <summary>Which rows the user has expanded, by row id.</summary>
    private readonly HashSet<string> expandedRowIds = [];

    /// <summary>The rendered item for each row, reused across <see cref="Update"/> calls.</summary>
    private readonly Dictionary<string, DataTableItem> itemsByKey = [];

    /// <summary>What the items control renders.</summary>
    private ObservableCollection<DataTableItem> items = [];

    /// <summary>Wires the rendered rows, and re-reads the content inset when this view loads.</summary>
    public DataTable()
    {
        ThemePalette.Install();
        itemsControl.SetResourceReference(FrameworkElement.StyleProperty, "DataTableStyle");
        itemsControl.ItemTemplate = new DataTemplate { VisualTree = new(typeof(DataTableRowView)) };
        itemsControl.ItemsSource = items;
        Child = itemsControl;
        Loaded += (_, _) =>
        {
            // The inset is inherited, so it can be read only once this view is in the tree; it is
            // read again on each Loaded.
            var current = ContentMargins.GetScrollBottom(this);
            if (current != bottomMargin)
            {
                bottomMargin = current;
                Update();
            }
        };
    }

    public DataTable(IReadOnlyList<TableRow> rows, Action onLoadMore = null) : this()
    {
        Rows = rows;
        OnLoadMore = onLoadMore;
    }

    public IReadOnlyList<TableRow> Rows
    {
        get => (IReadOnlyList<TableRow>)GetValue(RowsProperty);
        set => SetValue(RowsProperty, value);
    }

    public Action OnLoadMore
    {
        get => (Action)GetValue(OnLoadMoreProperty);
        set => SetValue(OnLoadMoreProperty, value);
    }

    /// <summary>Whether the row is currently expanded.</summary>
    internal bool IsExpanded(string rowId) => expandedRowIds.Contains(rowId);

    /// <summary>Flips one row between its collapsed and expanded rendering.</summary>
    internal void ToggleExpanded(string rowId)
    {
        // Remove reports whether the id was present, so one lookup both tests and clears.
        if (!expandedRowIds.Remove(rowId))
        {
            expandedRowIds.Add(rowId);
        }
    }

    /// <summary>Brings <see cref="items"/> up to <see cref="Rows"/> - reusing each row's existing <see cref="DataTableItem"/>,
    /// and inserting rows that are new at the top without replacing the rest.</summary>
    private void Update()
    {
        var next = new List<DataTableItem>();
        var seen = new HashSet<string>();
        // The last item is the load-more row when there is one, else the final data row; only it
        // gets the bottom inset.
        var lastIndex = Rows.Count - 1 + (OnLoadMore == null ? 0 : 1);
        void Emit(string key, TableRow row, int index)
        {
            // A repeated id is shown only once, at its first position.
            if (!seen.Add(key))
            {
                return;
            }
            // Reusing the item per key is what lets row views and their state survive updates.
            if (!itemsByKey.TryGetValue(key, out var item))
            {
                item = new DataTableItem(this, key);
                itemsByKey[key] = item;
            }
            item.Update(row, index == 0, index == lastIndex ? bottomMargin : 0);
            next.Add(item);
        }

        for (var index = 0; index < Rows.Count; index++)
        {
            Emit(Rows[index].Id, Rows[index], index);
        }
        if (OnLoadMore != null)
        {
            Emit(LoadMoreKey, null, Rows.Count);
        }

        // Items for rows that have gone are dropped so the cache does not grow without bound.
        foreach (var key in itemsByKey.Keys.Where(key => !seen.Contains(key)).ToList())
        {
            itemsByKey.Remove(key);
        }
        // Same items in the same order means no collection change and no re-render.
        if (next.SequenceEqual(items))
        {
            return;
        }
        // Rows new at the top are inserted in place, so the rows below them keep their views.
        var added = next.Count - items.Count;
        if (added > 0 && next.Skip(added).SequenceEqual(items))
        {
            for (var index = 0; index < added; index++)
            {
                items.Insert(index, next[index]);
            }
            return;
        }
        // Any other reshuffle swaps in a new collection, which regenerates every row view.
        items = new ObservableCollection<DataTableItem>(next);
        itemsControl.ItemsSource = items;
    }
}
