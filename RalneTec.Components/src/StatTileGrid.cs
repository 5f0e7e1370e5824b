/*
 * Lays out StatTile views, one per model, in a panel that fits as many minimum-width columns as
 * the width allows. When Title is set, it stacks a title header above the panel. MeasureOverride
 * decides the column count and stores it; ArrangeOverride reuses that count and places each row at
 * the height of its tallest tile. The caption appears only alongside a title.
 */
using RalneTec.ComponentModels;
using System.Windows;
using System.Windows.Controls;

namespace RalneTec.Components;

public sealed class StatTileGrid : ComponentView
{
  public static readonly DependencyProperty TitleProperty = Property<StatTileGrid, string?>(nameof(Title));

  public static readonly DependencyProperty CaptionProperty = Property<StatTileGrid, string?>(nameof(Caption));

  public static readonly DependencyProperty TilesProperty = Property<StatTileGrid, IReadOnlyList<StatTileModel>>(nameof(Tiles), Array.Empty<StatTileModel>());

  private sealed class AdaptiveTileGrid : Panel
  {
    /// <summary>
    /// MeasureOverride writes this and ArrangeOverride and ColumnWidth read it, so arranging relies
    /// on WPF measuring first.
    /// </summary>
    private int columns = 1;

    protected override Size MeasureOverride(Size availableSize)
    {
      var children = Children.Cast<UIElement>().ToList();
      if (children.Count == 0)
        return new Size();

      // With unbounded width, the panel asks for one row wide enough for every tile at minimum
      // width, so the column count below equals the child count.
      double width = double.IsInfinity(availableSize.Width) ? children.Count * StatTileGrid.MinimumTileWidth + (children.Count - 1) * StatTileGrid.Spacing : availableSize.Width;
      // Each column needs its minimum width plus one spacing; adding one spacing to the width
      // accounts for the missing trailing gap. For example, a width of 700 gives floor(710 / 230)
      // = 3 columns.
      columns = Math.Max(1, (int) Math.Floor((width + StatTileGrid.Spacing) / (StatTileGrid.MinimumTileWidth + StatTileGrid.Spacing)));
      // Continuing the example, 700 wide with 3 columns leaves (700 − 2 × 10) / 3 ≈ 226.7 per
      // column.
      double columnWidth = ColumnWidth(width);

      double totalHeight = 0;
      foreach (UIElement[] row in children.Chunk(columns))
      {
        double rowHeight = 0;
        foreach (UIElement child in row)
        {
          // Tiles are measured at the column width with unlimited height, so each reports its
          // natural height.
          child.Measure(new(columnWidth, double.PositiveInfinity));
          rowHeight = Math.Max(rowHeight, child.DesiredSize.Height);
        }
        totalHeight += rowHeight;
      }

      // Ceiling division: 7 tiles in 3 columns make 3 rows. Spacing is added only between rows,
      // not after the last.
      int rowCount = (children.Count + columns - 1) / columns;
      return new Size(width, totalHeight + StatTileGrid.Spacing * (rowCount - 1));
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
      double columnWidth = ColumnWidth(finalSize.Width);
      double y = 0;
      foreach (UIElement[] row in Children.Cast<UIElement>().Chunk(columns))
      {
        // Chunk never yields an empty row, so Max always has values. Giving every tile the row's
        // tallest height is what equalizes heights within a row.
        double rowHeight = row.Max(child => child.DesiredSize.Height);
        for (int index = 0; index < row.Length; index++)
          row[index].Arrange(new(index * (columnWidth + StatTileGrid.Spacing), y, columnWidth, rowHeight));
        y += rowHeight + StatTileGrid.Spacing;
      }
      return finalSize;
    }

    /// <summary>
    /// Clamped at zero so a width narrower than the gaps never yields a negative column width.
    /// </summary>
    private double ColumnWidth(double width) =>
      Math.Max(0, (width - StatTileGrid.Spacing * (columns - 1)) / columns);
  }

  public StatTileGrid() { Refresh(); }

  public StatTileGrid(string? title, string? caption, IReadOnlyList<StatTileModel> tiles)
  {
    Title = title;
    Caption = caption;
    Tiles = tiles;
    Refresh();
  }

  public StatTileGrid(IReadOnlyList<StatTileModel> tiles)
    : this(null, null, tiles) { }

  public string? Title
  {
    get => (string?) GetValue(TitleProperty);
    set => SetValue(TitleProperty, value);
  }

  public string? Caption
  {
    get => (string?) GetValue(CaptionProperty);
    set => SetValue(CaptionProperty, value);
  }

  public IReadOnlyList<StatTileModel> Tiles
  {
    get => (IReadOnlyList<StatTileModel>) GetValue(TilesProperty);
    set => SetValue(TilesProperty, value);
  }

  /// <summary>Content-hugging adaptive columns: each tile reserves a
  /// minimum width, columns and equal column widths are derived from
  /// the available space, and heights are equalized per row.</summary>
  public const double MinimumTileWidth = 220;

  internal const double Spacing = 10;

  protected override UIElement Build()
  {
    var grid = new AdaptiveTileGrid();
    foreach (StatTileModel tile in Tiles)
      grid.Children.Add(new StatTile(tile));

    // Without a title, the bare grid is returned and Caption is not shown.
    if (Title is not { } title)
      return grid;

    var header = new HStack(8)
    {
      Alignment = VerticalAlignment.Bottom,
      Children =
      {
        TextStyles.Font(TextStyles.Text(title, TextStyle.Subheadline), TextStyle.Subheadline, FontWeights.SemiBold),
      },
    };
    if (Caption is { } caption)
      header.Children.Add(TextStyles.SecondaryCaptionStyle(TextStyles.Text(caption, TextStyle.Body)));

    return new VStack(8, header, grid);
  }
}
