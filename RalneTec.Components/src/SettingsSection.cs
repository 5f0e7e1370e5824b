/*
 * Composes a settings group as a vertical stack: an optional bold group heading with a divider,
 * the section title, a rounded bordered container holding the child rows, and an optional
 * footnote. Title, Group, Footer and Content are dependency properties read by Build, which
 * creates a new element tree from their current values each time it runs. Both constructors call
 * Refresh, the parameterized one after assigning all four properties.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using RalneTec.ComponentModels;

namespace RalneTec.Components;

/// <summary>
/// A settings group: an optional bold group title + divider, the section title, one inset, hairline-separated,
/// rounded rows container, and an optional footer.
/// </summary>
public sealed class SettingsSection : ComponentView
{
    /// <summary>
    /// Vertical spacing between the group heading, its divider and the section title inside the top
    /// stack.
    /// </summary>
    public const double GroupTitleSpacing = 10;
    public const double GroupTopPadding = 16;
    public const double FooterInset = 10;
    public const double RowHorizontalPadding = 12;
    public const double RowVerticalPadding = 10;
    public static readonly DependencyProperty TitleProperty = Property<SettingsSection, string>("Title", string.Empty);
    public static readonly DependencyProperty GroupProperty = Property<SettingsSection, string?>("Group", null);
    public static readonly DependencyProperty FooterProperty = Property<SettingsSection, string?>("Footer", null);
    public static readonly DependencyProperty ContentProperty = Property<SettingsSection, IReadOnlyList<UIElement>>(
        "Content",
        Array.Empty<UIElement>());

    public SettingsSection() { Refresh(); }

    public SettingsSection(
        string title,
        string? group = null,
        string? footer = null,
        params UIElement[] children
    )
    {
        Title = title; Group = group; Footer = footer; Content = children; Refresh();
    }

    public string Title { get => (string) GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
    public string? Group { get => (string?) GetValue(GroupProperty); set => SetValue(GroupProperty, value); }
    public string? Footer { get => (string?) GetValue(FooterProperty); set => SetValue(FooterProperty, value); }
    public IReadOnlyList<UIElement> Content { get => (IReadOnlyList<UIElement>) GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

    protected override UIElement Build()
    {
        VStack stack = new VStack(GroupTitleSpacing) { Margin = new Thickness(0, 0, 0, 6) };

        // Only null skips the heading; an empty group string still adds a blank bold heading and
        // its divider.
        if (Group is string group)
        {
            TextBlock header = TextStyles.Foreground(TextStyles.Font(
                TextStyles.Text(group, TextStyle.Title),
                TextStyle.Title,
                FontWeights.Bold
            ), PaletteColor.Label);
            header.Margin = new Thickness(0, GroupTopPadding, 0, 0);
            stack.Children.Add(header);
            stack.Children.Add(Divider.Horizontal());
        }

        stack.Children.Add(TextStyles.SectionTitleStyle(TextStyles.Text(Title, TextStyle.Body)));

        StackPanel rows = new StackPanel();

        // Rows and separators alternate, with a separator only before each row after the first:
        // three rows give row, separator, row, separator, row, five children. Empty Content leaves
        // the rounded container in place with no rows.
        for (int index = 0; index < Content.Count; index++)
        {
            if (index > 0)
            {
                Border separator = Divider.Horizontal();
                // Separators are inset by the row padding, so they line up with row content rather
                // than the container's border.
                separator.Margin = new Thickness(RowHorizontalPadding, 0, RowHorizontalPadding, 0);
                rows.Children.Add(separator);
            }
            rows.Children.Add(new Border()
            {
                Padding = new Thickness(RowHorizontalPadding, RowVerticalPadding, RowHorizontalPadding, RowVerticalPadding),
                Child = Slot.Detached(Content[index]),
            });
        }

        Border container = new Border()
        {
            CornerRadius = new CornerRadius(8),
            BorderThickness = new Thickness(1),
            Child = rows,
        };
        container.SetPaletteBrush(Border.BackgroundProperty, PaletteColor.QuaternaryFill);
        container.SetPaletteBrush(Border.BorderBrushProperty, PaletteColor.Separator);

        // Zero spacing places the container directly under the title stack; the gap between them
        // comes from that stack's 6-unit bottom margin.
        VStack section = new VStack(0f, stack, container);

        // Footer follows the same null rule as Group: an empty string still adds an empty
        // footnote.
        if (Footer is string footer)
        {
            TextBlock footnote = TextStyles.Wrapping(
                TextStyles.SecondaryCaptionStyle(TextStyles.Text(footer, TextStyle.Body))
            );
            footnote.Margin = new Thickness(FooterInset, 6, FooterInset, 0);
            section.Children.Add(footnote);
        }

        return section;
    }
}
