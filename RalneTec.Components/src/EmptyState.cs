/*
 * Shows a centered placeholder from three string dependency properties: an icon name that defaults
 * to "tray", and a title and message that default to empty. Each constructor calls Refresh only
 * after any given values are set. Build reads all three properties each time it runs and returns a
 * new element tree.
 */
using System.Windows;
using System.Windows.Controls;

namespace RalneTec.Components;

/// <summary>
/// Centered placeholder with an icon, title and message, capped at 380 wide.
/// </summary>
public sealed class EmptyState : ComponentView
{
    public static readonly DependencyProperty SystemImageProperty =
        Property<EmptyState, string>(nameof(SystemImage), "tray");

    public static readonly DependencyProperty TitleProperty =
        Property<EmptyState, string>(nameof(Title), string.Empty);

    public static readonly DependencyProperty MessageProperty =
        Property<EmptyState, string>(nameof(Message), string.Empty);

    /// <summary>
    /// Builds once at construction. Later property changes depend on ComponentView to refresh.
    /// </summary>
    public EmptyState()
    {
        Refresh();
    }

    public EmptyState(string systemImage, string title, string message)
    {
        // The values are assigned before Refresh so that the first build uses them instead of the
        // defaults.
        SystemImage = systemImage;
        Title = title;
        Message = message;
        Refresh();
    }

    public string SystemImage
    {
        get => (string)GetValue(SystemImageProperty);
        set => SetValue(SystemImageProperty, value);
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public string Message
    {
        get => (string)GetValue(MessageProperty);
        set => SetValue(MessageProperty, value);
    }

    protected override UIElement Build()
    {
        var image = TextStyles.Secondary(new SymbolImage(SystemImage, 44));
        var title = TextStyles
            .Font(TextStyles.Text(Title, TextStyle.Title2), TextStyle.Title2, FontWeights.Bold)
            .Wrapping();
        // Centering is set on each text block so that wrapped lines center within the 380 cap.
        title.TextAlignment = TextAlignment.Center;

        var message = TextStyles.Secondary(TextStyles.Text(Message, TextStyle.Body)).Wrapping();
        message.TextAlignment = TextAlignment.Center;

        // The 6 spacer adds to the stack's 6 spacing, so the icon sits farther from the title than
        // the title does from the message.
        var stack = new VStack(
            6,
            image,
            new Spacer(6),
            title,
            message)
        {
            Alignment = HorizontalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            MaxWidth = 380,
            Margin = new Thickness(20)
        };

        // The Grid wrapper lets the stack's center alignment take effect inside whatever space the
        // host gives.
        return new Grid { Children = { stack } };
    }
}
