using System.Windows;
using System.Windows.Controls;
using RalneTec.ComponentModels;

namespace RalneTec.Components;

/// <summary>
/// A message across the top of the content on an accent wash, with its action, an optional second action
/// and an optional dismiss button.
/// </summary>
public sealed class Banner : Decorator
{
    private readonly TextBlock messageText = TextStyles.Text(string.Empty, TextStyle.Callout).Wrapping();
    private readonly SymbolImage symbol = new("person.crop.circle.badge.plus", 18);

    public Banner(string message, string actionTitle, Action action, string? secondaryTitle = null,
        Action? secondaryAction = null, Action? dismiss = null)
    {
        ThemePalette.Install();
        symbol.Foreground(PaletteColor.Accent);
        Message = message;
        // The spacer pushes the buttons to the right edge; the message wraps in what is left.
        var row = new HStack(10, symbol, messageText.Flexible(), new Spacer(8));
        if (secondaryTitle != null) row.Children.Add(new SecondaryButton(secondaryTitle, secondaryAction));
        row.Children.Add(new PrimaryButton(actionTitle, action));
        if (dismiss != null) row.Children.Add(new IconButton("xmark", "Dismiss", dismiss));
        // The wash is a separate border under the row, so only the tint is faded.
        var wash = new Border { CornerRadius = new CornerRadius(10), Opacity = 0.12 };
        ThemePalette.SetPaletteBrush(wash, Border.BackgroundProperty, PaletteColor.Accent);
        Child = new Grid { Children = { wash, new Border { Padding = new Thickness(14, 10, 10, 10), Child = row } } };
    }

    public string Message
    {
        get => messageText.Text;
        set => messageText.Text = value;
    }

    /// <summary>The symbol name shown before the message.</summary>
    public string Symbol
    {
        get => symbol.SystemImage;
        set => symbol.SystemImage = value;
    }
}
