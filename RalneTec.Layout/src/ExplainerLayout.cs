/*
 * Builds a fixed-width explainer as a vertical stack, 16 apart, holding the title, the Body
 * elements and a button row. Body is a list property whose change callback rebuilds the stack.
 * SecondaryAction and PrimaryAction are single slots tied to their own Borders inside the button
 * row.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using RalneTec.Components;

namespace RalneTec.Layout;

/// <summary>
/// An explainer: a bold title, calm body copy, and a
/// trailing [secondary][primary] button pair. Fixed 460pt width per the design
/// mock.
/// </summary>
public sealed class ExplainerLayout : Decorator
{
    /// <summary>The explainer dialog width the design mock fixes (460pt).</summary>
    public const double ExplainerWidth = 460;

    public static readonly DependencyProperty BodyProperty =
        LayoutSlots.RegisterList<ExplainerLayout>(
            nameof(Body), layout => layout.Arrange());

    public static readonly DependencyProperty SecondaryActionProperty =
        LayoutSlots.Register<ExplainerLayout>(
            nameof(SecondaryAction), layout => layout.secondaryHost);

    public static readonly DependencyProperty PrimaryActionProperty =
        LayoutSlots.Register<ExplainerLayout>(
            nameof(PrimaryAction), layout => layout.primaryHost);

    private readonly TextBlock titleText = TextStyles.Font(
        TextStyles.Text(string.Empty, TextStyle.Headline), TextStyle.Headline, FontWeights.Bold)
        .Wrapping<TextBlock>();
    private readonly Border secondaryHost = new() { HorizontalAlignment = HorizontalAlignment.Left };
    private readonly Border primaryHost = new() { HorizontalAlignment = HorizontalAlignment.Right };
    /// <summary>
    /// Both hosts share this grid's single cell. Their opposite horizontal alignments put the
    /// secondary action at the left edge and the primary action at the right.
    /// </summary>
    private readonly Grid buttons;
    private readonly VStack column = new(16);

    public string Title
    {
        get => titleText.Text;
        set => titleText.Text = value;
    }

    public IReadOnlyList<UIElement> Body
    {
        get => (IReadOnlyList<UIElement>)GetValue(BodyProperty);
        set => SetValue(BodyProperty, value);
    }

    public UIElement? SecondaryAction
    {
        get => (UIElement?)GetValue(SecondaryActionProperty);
        set => SetValue(SecondaryActionProperty, value);
    }

    public UIElement? PrimaryAction
    {
        get => (UIElement?)GetValue(PrimaryActionProperty);
        set => SetValue(PrimaryActionProperty, value);
    }

    public ExplainerLayout()
    {
        ThemePalette.Install();
        // The buttons grid must be built before the Arrange call below, because Arrange places it
        // as the stack's last child.
        buttons = new Grid();
        buttons.Children.Add(secondaryHost);
        buttons.Children.Add(primaryHost);
        // The 460 width includes 24 of padding on each side, which leaves 412 for the title, body
        // and button row.
        Child = new Border
        {
            Padding = new Thickness(24),
            Child = column,
            Width = ExplainerWidth,
            HorizontalAlignment = HorizontalAlignment.Left,
        };
        Arrange();
    }

    public ExplainerLayout(
        string title,
        IReadOnlyList<UIElement> body,
        UIElement? secondaryAction,
        UIElement? primaryAction) : this()
    {
        Title = title;
        Body = body;
        SecondaryAction = secondaryAction;
        PrimaryAction = primaryAction;
    }

    /// <summary>
    /// Only Body changes rebuild the stack. Action changes go through their hosts, which already
    /// sit in the buttons grid, so they need no rebuild.
    /// </summary>
    private void Arrange() =>
        LayoutSlots.Fill(column, [titleText, .. Body, buttons]);
}
