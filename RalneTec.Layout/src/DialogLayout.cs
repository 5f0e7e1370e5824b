/*
 * Builds a fixed-width dialog as one vertical stack, 14 apart, holding the title, the Content
 * elements and an action row. Content and Actions are list properties rather than single slots.
 * Their change callbacks rebuild the column or the action row through LayoutSlots.Fill.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using RalneTec.Components;

namespace RalneTec.Layout;

/// <summary>
/// A working dialog: a bold title, a body of fields/controls, and a
/// trailing action row. Width is the design mock's fixed 480pt.
/// </summary>
public sealed class DialogLayout : Decorator
{
    /// <summary>The working-dialog width the design mock fixes (480pt).</summary>
    public const double DialogWidth = 480;

    public static readonly DependencyProperty ContentProperty =
        LayoutSlots.RegisterList<DialogLayout>(
            nameof(Content), layout => layout.Arrange());

    public static readonly DependencyProperty ActionsProperty =
        LayoutSlots.RegisterList<DialogLayout>(
            nameof(Actions), layout => layout.ArrangeActions());

    private readonly TextBlock titleText = TextStyles.Font(
        TextStyles.Text(string.Empty, TextStyle.Headline), TextStyle.Headline, FontWeights.Bold)
        .Wrapping<TextBlock>();
    private readonly HStack actionRow = new() { Spacing = 10, Margin = new Thickness(0, 4, 0, 0) };
    private readonly VStack column = new(14);

    public string Title
    {
        get => titleText.Text;
        set => titleText.Text = value;
    }

    public IReadOnlyList<UIElement> Content
    {
        get => (IReadOnlyList<UIElement>)GetValue(ContentProperty);
        set => SetValue(ContentProperty, value);
    }

    public IReadOnlyList<UIElement> Actions
    {
        get => (IReadOnlyList<UIElement>)GetValue(ActionsProperty);
        set => SetValue(ActionsProperty, value);
    }

    public DialogLayout()
    {
        ThemePalette.Install();
        // The 480 width is set on the padded Border, so the stack gets 480 − 2×24 = 432 for the
        // title, fields and actions.
        Child = new Border
        {
            Padding = new Thickness(24),
            Child = column,
            Width = DialogWidth,
            HorizontalAlignment = HorizontalAlignment.Left,
        };
        // Both are run once so the column already holds the title and the action row before any
        // list is assigned.
        Arrange();
        ArrangeActions();
    }

    public DialogLayout(
        string title,
        IReadOnlyList<UIElement> content,
        IReadOnlyList<UIElement> actions) : this()
    {
        Title = title;
        Content = content;
        Actions = actions;
    }

    private void Arrange() =>
        LayoutSlots.Fill(column, [titleText, .. Content, actionRow]);

    /// <summary>
    /// A Spacer is placed ahead of the actions on every rebuild, so it always stays the row's first
    /// child.
    /// </summary>
    private void ArrangeActions() =>
        LayoutSlots.Fill(actionRow, [new Spacer(0), .. Actions]);
}
