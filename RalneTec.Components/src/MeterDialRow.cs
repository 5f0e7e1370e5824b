using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using RalneTec.ComponentModels;

namespace RalneTec.Components;

/// <summary>
/// The meters as a row of dials: each a ring filled to its score out of ten in the meter's colour, the score in
/// the middle and the title with its symbol beneath.
/// </summary>
public sealed class MeterDialRow : ComponentView
{
    /// <summary>The dial's diameter.</summary>
    private const double DialSize = 64;

    private const double RingWidth = 6;

    public static readonly DependencyProperty DialsProperty = Property<MeterDialRow, IReadOnlyList<MeterDialModel>>(
        nameof(Dials), Array.Empty<MeterDialModel>());

    public MeterDialRow(IReadOnlyList<MeterDialModel> dials)
    {
        Dials = dials;
        Refresh();
    }

    public IReadOnlyList<MeterDialModel> Dials
    {
        get => (IReadOnlyList<MeterDialModel>)GetValue(DialsProperty);
        set => SetValue(DialsProperty, value);
    }

    protected override UIElement Build()
    {
        var row = new HStack(28) { HorizontalAlignment = HorizontalAlignment.Left };
        foreach (var dial in Dials) row.Children.Add(Dial(dial));
        return row;
    }

    private static UIElement Dial(MeterDialModel dial)
    {
        var track = new Ellipse { StrokeThickness = RingWidth };
        ThemePalette.SetPaletteBrush(track, Shape.StrokeProperty, PaletteColor.TertiaryFill);
        var arc = new Path { StrokeThickness = RingWidth, StrokeStartLineCap = PenLineCap.Round,
            StrokeEndLineCap = PenLineCap.Round, Data = Arc(MeterDialModel.Fraction(dial.Score)) };
        ThemePalette.SetPaletteBrush(arc, Shape.StrokeProperty, dial.Color);

        // The score takes on the dial's colour as it nears ten: a copy in that colour lies over the
        // label-coloured one at the label colour share.
        var tint = Score(dial, dial.Color);
        tint.Opacity = MeterDialModel.LabelColorShare(dial.Score);
        var center = new VStack(0, new Grid { Children = { Score(dial, PaletteColor.Label), tint } },
            TextStyles.Text("of " + MeterDialModel.MaximumText, TextStyle.Caption2).Secondary())
        {
            Alignment = HorizontalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
        var face = new Grid { Width = DialSize, Height = DialSize, Children = { track, arc, center } };

        var title = new HStack(4,
            dial.SystemImage is { } image ? new SymbolImage(image, 12).Secondary() : null,
            TextStyles.Text(dial.Title, TextStyle.Caption).Secondary());
        var content = new VStack(6, face, title) { Alignment = HorizontalAlignment.Center };
        // The dial reads as one sentence, score and maximum included.
        AutomationProperties.SetName(content, dial.AccessibilityLabel);
        return content;
    }

    private static TextBlock Score(MeterDialModel dial, PaletteColor color) =>
        TextStyles.Text(MeterDialModel.ScoreText(dial.Score), TextStyle.Headline).MonospacedDigits().Foreground(color);

    /// <summary>
    /// The filled part of the ring, clockwise from the top, on the ring's centre line (the track's stroke lies
    /// inside its bounds). None at zero, the whole circle at one.
    /// </summary>
    private static Geometry? Arc(double fraction)
    {
        var radius = (DialSize - RingWidth) / 2;
        var center = new Point(DialSize / 2, DialSize / 2);
        if (fraction <= 0) return null;
        if (fraction >= 1) return new EllipseGeometry(center, radius, radius);
        var angle = fraction * 2 * Math.PI;
        var end = new Point(center.X + radius * Math.Sin(angle), center.Y - radius * Math.Cos(angle));
        var figure = new PathFigure { StartPoint = new Point(center.X, center.Y - radius), IsFilled = false };
        figure.Segments.Add(new ArcSegment(end, new Size(radius, radius), 0, fraction > 0.5, SweepDirection.Clockwise, true));
        return new PathGeometry { Figures = { figure } };
    }
}
