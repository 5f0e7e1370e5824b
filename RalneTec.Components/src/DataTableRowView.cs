/*
 * Renders one entry of a data table as a WPF element. A DataTableItem holds the row to show (null
 * means a load-more slot), whether it is the first entry and a bottom margin, and raises Changed
 * only when one of those visibly differs. DataTableRowView takes the item from its DataContext,
 * listens to Changed and rebuilds its whole child tree on each notification. The tree is a
 * load-more button or a row with a timestamp, title, duration, type badge and action button, plus
 * optional subtitle, activity and detail lines. Expansion state is kept on the owning DataTable,
 * and DetailGrid lays the detail pairs out in one or two columns.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RalneTec.ComponentModels;

namespace RalneTec.Components;

internal sealed class DataTableItem(DataTable owner, string key)
{
    public DataTable Owner { get; } = owner;

    public string Key { get; } = key;

    public TableRow? Row { get; private set; }

    public bool IsFirst { get; private set; }

    public double BottomMargin { get; private set; }

    public event Action? Changed;

    /// <summary>
    /// Row is replaced with the new instance even when its content matches, so later reads such as
    /// the action menu see the latest row object; only Changed is skipped when nothing differs.
    /// </summary>
    public void Update(TableRow? row, bool isFirst, double bottomMargin)
    {
        var changed =
            !HasSameContent(Row, row)
            || IsFirst != isFirst
            || BottomMargin != bottomMargin;

        Row = row;
        IsFirst = isFirst;
        BottomMargin = bottomMargin;

        if (changed)
        {
            Changed?.Invoke();
        }
    }

    /// <summary>
    /// Two nulls count as equal and one null as different. Activity and Details are compared
    /// element by element, and actions only by their Id and Title pairs, so any other difference in
    /// an action does not trigger a rebuild.
    /// </summary>
    private static bool HasSameContent(TableRow? current, TableRow? next)
    {
        if (current == null || next == null)
        {
            return current == null && next == null;
        }

        return
            current.Id == next.Id &&
            current.Timestamp == next.Timestamp &&
            current.Title == next.Title &&
            current.Subtitle == next.Subtitle &&
            current.Duration == next.Duration &&
            current.RowType == next.RowType &&
            current.Totals == next.Totals &&
            current.Activity.SequenceEqual(next.Activity) &&
            current.Details.SequenceEqual(next.Details) &&
            current.Actions.Select(action => (action.Id, action.Title)).SequenceEqual(
                next.Actions.Select(action => (action.Id, action.Title)));
    }
}

internal sealed class DataTableRowView : Decorator
{
    private DataTableItem? item;
    /// <summary>
    /// Cached action button, kept together with the id of the row it was created for.
    /// </summary>
    private IconButton? actionButton;
    private string? actionButtonRowId;

    public DataTableRowView()
    {
        // The old item is unsubscribed before the new one is taken, so a reused view never
        // rebuilds for an item it no longer shows. Rebuild runs even for a null context so that it
        // clears the child.
        DataContextChanged += (_, _) =>
        {
            if (item != null)
            {
                item.Changed -= Rebuild;
            }

            item = DataContext as DataTableItem;
            if (item != null)
            {
                item.Changed += Rebuild;
            }

            Rebuild();
        };
    }

    private void Rebuild()
    {
        if (item == null)
        {
            Child = null;
            return;
        }

        var content = item.Row == null
            ? LoadMore(item)
            : RowBody(item, item.Row);

        // Every entry except the first gets a divider above it, so lines appear only between
        // entries.
        Child = item.IsFirst
            ? content
            : new VStack(0, [Divider.Horizontal(), content]);
    }

    /// <summary>
    /// The button calls the owner's OnLoadMore if it is set. The item's bottom margin is added to
    /// the padding, so a margin of 8 gives a bottom padding of 18.
    /// </summary>
    private static UIElement LoadMore(DataTableItem item)
    {
        var button = new SecondaryButton("Load more", () => item.Owner.OnLoadMore?.Invoke())
        {
            FontSize = 12,
            Padding = new Thickness(10, 2, 10, 3),
            MinHeight = 0,
            HorizontalAlignment = HorizontalAlignment.Center
        };

        return new Border
        {
            Padding = new Thickness(0, 10, 0, 10 + item.BottomMargin),
            Child = button
        };
    }

    private UIElement RowBody(DataTableItem item, TableRow row)
    {
        // The time is converted to local time and formatted with the current culture's long time
        // pattern. The fixed width keeps titles aligned across rows.
        var timestamp = TextStyles.OneLine(
            TextStyles.TimestampStyle(
                TextStyles.Text(
                    row.Timestamp.ToLocalTime().ToString("T", System.Globalization.CultureInfo.CurrentCulture),
                    TextStyle.Body)));
        timestamp.Width = DataTable.TimestampWidth;

        var title = TextStyles.OneLine(TextStyles.Text(row.Title, TextStyle.Callout)).Flexible();
        var trailing = row.Duration == null
            ? null
            : TextStyles.TimestampStyle(TextStyles.Text(row.Duration, TextStyle.Body));

        // The 24 by 20 border is always present, even with no actions, so badges line up from row
        // to row.
        var header = new HStack(
            DataTable.ColumnSpacing,
            [
                new HStack(DataTable.ColumnSpacing, [timestamp, title, trailing]) { Alignment = VerticalAlignment.Bottom }.Flexible(),
                new Spacer(8),
                Badge(row.RowType),
                new Border
                {
                    Width = 24,
                    Height = 20,
                    Child = row.Actions.Count == 0 ? null : ActionButton(row.Id)
                }
            ]);

        var details = new VStack(3, [header]);
        if (row.HasSubtitleLine || row.HasActivityLine)
        {
            // Subtitle, activity and detail lines are indented by a fixed 94 units from the row's
            // left edge.
            var expanded = new VStack(6, Array.Empty<UIElement>())
            {
                Margin = new Thickness(94, 0, 0, 0)
            };

            if (row.HasSubtitleLine)
            {
                expanded.Children.Add(SubtitleLine(item, row));
            }

            if (row.HasActivityLine)
            {
                expanded.Children.Add(
                    new HStack(
                        8,
                        [
                            row.Activity.Count == 0 ? null : new MinuteActivityStrip(row.Activity),
                            row.Totals == null
                                ? null
                                : TextStyles.OneLine(
                                    TextStyles.SecondaryCaptionStyle(
                                        TextStyles.Text(row.Totals, TextStyle.Body))).Flexible()
                        ])
                    {
                        HorizontalAlignment = HorizontalAlignment.Left
                    });
            }

            // The detail grid appears only while the owner reports this row expanded and the row
            // has details.
            if (item.Owner.IsExpanded(row.Id) && row.Details.Count > 0)
            {
                expanded.Children.Add(
                    new DetailGrid(row.Details)
                    {
                        HorizontalAlignment = HorizontalAlignment.Left
                    });
            }

            details.Children.Add(expanded);
        }

        // A transparent background, unlike a null one, makes the whole padded area respond to hit
        // testing.
        return new Border
        {
            Padding = new Thickness(0, 6, 0, 6 + item.BottomMargin),
            Background = Brushes.Transparent,
            Child = details
        };
    }

    /// <summary>
    /// The subtitle is truncated in the middle. The dot separator is added only when a subtitle and
    /// the expand link are both present. The link toggles the owner's expansion state for this row
    /// id and then rebuilds this view right away.
    /// </summary>
    private UIElement SubtitleLine(DataTableItem item, TableRow row)
    {
        var line = new HStack(4, Array.Empty<UIElement>())
        {
            HorizontalAlignment = HorizontalAlignment.Left
        };

        if (row.Subtitle is { } subtitle)
        {
            line.Children.Add(TextStyles.SecondaryCaptionStyle(new MiddleTruncatedText(subtitle)).Flexible());
        }

        if (row.Details.Count > 0)
        {
            if (row.Subtitle != null)
            {
                line.Children.Add(TextStyles.SecondaryCaptionStyle(TextStyles.Text("·", TextStyle.Body)));
            }

            line.Children.Add(
                new LinkButton(
                    item.Owner.IsExpanded(row.Id) ? "Show less" : "Show more",
                    () =>
                    {
                        item.Owner.ToggleExpanded(row.Id);
                        Rebuild();
                    }));
        }

        return line;
    }

    /// <summary>
    /// A fully rounded background in the row type's palette color at 15% opacity sits behind the
    /// label, which uses the same color at full strength; the Grid stacks the two.
    /// </summary>
    private static UIElement Badge(TableRowType rowType)
    {
        var color = Palette.Color(rowType);
        var background = new Border { CornerRadius = new CornerRadius(100), Opacity = 0.15 };
        ThemePalette.SetPaletteBrush(background, Border.BackgroundProperty, color);

        var label = TextStyles.Foreground(
            TextStyles.Text(Palette.Label(rowType), TextStyle.Caption2),
            color);
        label.Margin = new Thickness(7, 2, 7, 2);

        return new Grid
        {
            Children = { background, label },
            VerticalAlignment = VerticalAlignment.Center
        };
    }

    /// <summary>
    /// When the view rebuilds for the same row id, the cached button goes back through
    /// Slot.Detached. A new row id creates a new button and replaces the cache.
    /// </summary>
    private IconButton ActionButton(string rowId)
    {
        if (actionButton != null && actionButtonRowId == rowId)
        {
            return Slot.Detached(actionButton);
        }

        var button = new IconButton("hand.raised", DataTable.BlockMenuTitle)
        {
            ImageSize = 13,
            Padding = new Thickness(0),
            Width = 24,
            Height = 20
        };

        button.Click += (_, _) => OpenActionMenu(button);
        System.Windows.Automation.AutomationProperties.SetName(button, DataTable.BlockMenuTitle);
        actionButton = button;
        actionButtonRowId = rowId;

        return button;
    }

    private void OpenActionMenu(IconButton button)
    {
        // The row is read when the click happens, not when the button was built; with no row, no
        // menu opens.
        if (item?.Row is not { } row)
        {
            return;
        }

        // Captured here because inside the loop the local MenuItem is also named item and hides
        // the field.
        var currentItem = item;
        var menu = new ContextMenu
        {
            PlacementTarget = button,
            Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom
        };

        // The first entry is a disabled title that heads the list of actions.
        menu.Items.Add(
            new MenuItem
            {
                Header = TextStyles.Secondary(
                    TextStyles.Font(TextStyles.Text(DataTable.BlockMenuTitle, TextStyle.Body), TextStyle.Caption, FontWeights.SemiBold)),
                IsEnabled = false
            });

        foreach (var action in row.Actions)
        {
            var actionId = action.Id;
            var item = new MenuItem { Header = action.Title };
            // On click, the action is looked up by id in the item's current row, so a newer row's
            // version is performed. The action captured when the menu opened is used when the id
            // is no longer there.
            item.Click += (_, _) =>
                (currentItem.Row?.Actions.FirstOrDefault(current => current.Id == actionId) ?? action)
                    .Perform();
            menu.Items.Add(item);
        }

        menu.IsOpen = true;
    }

    /// <summary>
    /// Children are stored in pairs: detail i has its label at index 2i and its value at 2i+1.
    /// </summary>
    private sealed class DetailGrid : Panel
    {
        private const double LabelValueSpacing = 16;
        private const double ColumnGap = 32;
        private const double RowSpacing = 3;

        private readonly int count;
        private int columns = 1;
        /// <summary>
        /// The layout is label and value widths per column: [label0, value0, label1, value1] for
        /// two columns.
        /// </summary>
        private double[] widths = Array.Empty<double>();

        public DetailGrid(IReadOnlyList<TableRowDetail> details)
        {
            count = details.Count;
            foreach (var detail in details)
            {
                Children.Add(TextStyles.SecondaryCaptionStyle(TextStyles.Text(detail.Label, TextStyle.Body)));
                Children.Add(TextStyles.CaptionStyle(TextStyles.Text(detail.Value, TextStyle.Body)));
            }
        }

        private Size LabelSize(int index) => Children[index * 2].DesiredSize;

        private Size ValueSize(int index) => Children[index * 2 + 1].DesiredSize;

        /// <summary>
        /// Detail i goes to column i % columnCount, so with two columns details 0, 2, 4 go left and
        /// 1, 3 go right. Each slot keeps the widest measured label or value.
        /// </summary>
        private double[] ColumnWidths(int columnCount)
        {
            var result = new double[columnCount * 2];
            for (var index = 0; index < count; index++)
            {
                var column = index % columnCount;
                result[column * 2] = Math.Max(result[column * 2], LabelSize(index).Width);
                result[column * 2 + 1] = Math.Max(result[column * 2 + 1], ValueSize(index).Width);
            }

            return result;
        }

        /// <summary>
        /// Each column adds one label-to-value gap, and each gap between columns adds ColumnGap.
        /// For example, [40, 60, 30, 50] gives 180 + 32 + 32 = 244, and [40, 60] gives 100 + 16 + 0
        /// = 116.
        /// </summary>
        private static double TotalWidth(double[] columnWidths)
        {
            return columnWidths.Sum()
                + LabelValueSpacing * (columnWidths.Length / 2)
                + ColumnGap * (columnWidths.Length / 2 - 1);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement child in Children)
            {
                // Children are measured unconstrained so that their natural widths drive the
                // column choice.
                child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            }

            var twoColumnWidths = ColumnWidths(2);
            // Two columns are used only with at least two details and when the two-column width
            // fits the available width.
            columns = count > 1 && TotalWidth(twoColumnWidths) <= availableSize.Width ? 2 : 1;
            widths = columns == 2 ? twoColumnWidths : ColumnWidths(1);

            double height = 0;
            // Details are grouped into rows of `columns` items. Each row is as tall as its tallest
            // label or value, with RowSpacing between rows.
            for (var rowStart = 0; rowStart < count; rowStart += columns)
            {
                double rowHeight = 0;
                for (var index = rowStart; index < Math.Min(rowStart + columns, count); index++)
                {
                    rowHeight = Math.Max(rowHeight, Math.Max(LabelSize(index).Height, ValueSize(index).Height));
                }

                height += rowHeight + (rowStart > 0 ? RowSpacing : 0);
            }

            // The reported width never exceeds the available width, even if the columns are wider.
            return new Size(Math.Min(TotalWidth(widths), availableSize.Width), height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double y = 0;
            // Rows are grouped the same way as in MeasureOverride, using the columns and widths it
            // stored, so measure must run first.
            for (var rowStart = 0; rowStart < count; rowStart += columns)
            {
                double rowHeight = 0;
                double x = 0;
                for (var index = rowStart; index < Math.Min(rowStart + columns, count); index++)
                {
                    var column = index - rowStart;
                    if (column > 0)
                    {
                        x += ColumnGap;
                    }

                    Children[index * 2].Arrange(new Rect(x, y, widths[column * 2], LabelSize(index).Height));
                    x += widths[column * 2] + LabelValueSpacing;
                    Children[index * 2 + 1].Arrange(new Rect(x, y, widths[column * 2 + 1], ValueSize(index).Height));
                    x += widths[column * 2 + 1];
                    rowHeight = Math.Max(rowHeight, Math.Max(LabelSize(index).Height, ValueSize(index).Height));
                }

                y += rowHeight + RowSpacing;
            }

            return finalSize;
        }
    }
}
