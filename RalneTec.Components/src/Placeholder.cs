using System.Windows;
using System.Windows.Controls;
using RalneTec.ComponentModels;

namespace RalneTec.Components;

/// <summary>A secondary prompt laid over an empty text box, where the typed text starts.</summary>
public static class Placeholder
{
    /// <summary>
    /// The text box and its prompt in one grid: the box is the first child and the prompt
    /// <see cref="TextBlock"/> the second. The prompt shows only while the box is empty.
    /// </summary>
    public static Grid Wrap(TextBox textBox, string prompt, bool multiline)
    {
        // The hint ignores hit testing so clicks fall through to the editor beneath it.
        var hint = TextStyles.Foreground(new TextBlock { Text = prompt, IsHitTestVisible = false,
            VerticalAlignment = multiline ? VerticalAlignment.Top : VerticalAlignment.Center,
            TextWrapping = multiline ? TextWrapping.Wrap : TextWrapping.NoWrap,
            TextTrimming = TextTrimming.CharacterEllipsis }, PaletteColor.SecondaryLabel);
        // Binding the font size keeps the hint the same size as the editor text under any theme.
        hint.SetBinding(TextBlock.FontSizeProperty, new System.Windows.Data.Binding(nameof(TextBox.FontSize)) { Source = textBox });
        void UpdateHint() => hint.Visibility = textBox.Text.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
        textBox.TextChanged += (_, _) => UpdateHint();
        // Padding and border come from the applied style, which is only known once loaded. The
        // hint is offset by them, plus 2 horizontally, so it sits where the typed text starts.
        textBox.Loaded += (_, _) => hint.Margin = new Thickness(
            textBox.Padding.Left + textBox.BorderThickness.Left + 2,
            multiline ? textBox.Padding.Top + textBox.BorderThickness.Top : 0,
            textBox.Padding.Right + textBox.BorderThickness.Right, 0);
        UpdateHint();
        return new Grid { Children = { textBox, hint } };
    }
}
