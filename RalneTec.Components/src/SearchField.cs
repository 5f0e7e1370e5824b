/*
 * Builds a single-line search box from a magnifying-glass icon, a text box wrapped with a
 * placeholder prompt, and a clear button, laid out in a three-column grid inside a rounded, filled
 * border. The Text dependency property is the shared state. Keystrokes copy the box's text into
 * it, and the clear button empties it. Its change callback pushes the value back into the box,
 * shows or hides the clear button and raises TextChanged, writing the box only when the strings
 * differ.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using RalneTec.ComponentModels;
using TextBox = System.Windows.Controls.TextBox;

namespace RalneTec.Components;

public sealed class SearchField : Decorator
{
    /// <summary>
    /// Binds two-way by default, so a bound source follows Text as each keystroke updates it.
    /// </summary>
    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
        nameof(Text),
        typeof(string),
        typeof(SearchField),
        new FrameworkPropertyMetadata(
            string.Empty,
            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            OnTextChanged
        )
    );
    private readonly TextBox textBox;
    private readonly IconButton clearButton;
    private readonly Grid placeholderHost;
    private string prompt;

    public SearchField() : this(string.Empty, string.Empty) { }

    public SearchField(string text, string prompt)
    {
        textBox = new TextBox() { FontSize = 13 };
        ThemePalette.Install();
        this.prompt = prompt;

        textBox.SetResourceReference(StyleProperty, "PlainTextBoxStyle");
        AutomationProperties.SetName(textBox, prompt);

        // Clearing goes through Text rather than the box, so OnTextChanged empties the box, hides
        // this button and raises TextChanged in one path.
        clearButton = new IconButton("xmark.circle.fill", "Clear", () => { Text = string.Empty; })
        {
            ImageSize = 11,
            Padding = new Thickness(1),
            Visibility = Visibility.Collapsed,
        };
        AutomationProperties.SetName(clearButton, "Clear search");

        textBox.TextChanged += delegate { Text = textBox.Text; };

        placeholderHost = Placeholder.Wrap(textBox, prompt, false);
        Grid.SetColumn(placeholderHost, 1);

        SymbolImage icon = (new SymbolImage("magnifyingglass", 12)).Secondary();
        Border iconBorder = new Border() { Child = icon };
        Grid.SetColumn(iconBorder, 0);

        iconBorder.Margin = new Thickness(0, 0, 6, 0);
        Border clearBorder = new Border() { Child = clearButton };
        clearBorder.Margin = new Thickness(6, 0, 0, 0);
        Grid.SetColumn(clearBorder, 2);

        Grid stack = new Grid();
        stack.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
        stack.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
        stack.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
        stack.Children.Add(iconBorder);
        stack.Children.Add(placeholderHost);
        stack.Children.Add(clearBorder);

        Border framedField = new Border()
        {
            CornerRadius = new CornerRadius(7),
            Padding = new Thickness(8, 5, 8, 5),
            Child = stack,
        };
        framedField.SetPaletteBrush(Border.BackgroundProperty, PaletteColor.TertiaryFill);
        Child = framedField;
        // When text is empty this equals the default, so no change callback runs; the clear button
        // then stays collapsed from its initializer and no TextChanged is raised.
        Text = text;
    }

    public event EventHandler<string>? TextChanged;

    public string Text
    {
        get => (string) GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public string Prompt
    {
        get => prompt;
        set
        {
            prompt = value;
            AutomationProperties.SetName(textBox, value);

            // The prompt label is looked up as the wrapper's second child; if that slot is not a
            // TextBlock, only the field's automation name changes.
            if (placeholderHost.Children[1] is TextBlock placeholder)
            {
                placeholder.Text = value;
            }
        }
    }

    private static void OnTextChanged(DependencyObject element, DependencyPropertyChangedEventArgs arguments)
    {
        SearchField self = (SearchField) element;
        // A null from a binding is treated as empty, so the clear button hides and listeners get
        // an empty string rather than null.
        string text = (string?) arguments.NewValue ?? string.Empty;
        // Skipping an equal write keeps a keystroke's round trip from reassigning the box's own
        // text, which would raise its TextChanged again.
        if (self.textBox.Text != text)
        {
            self.textBox.Text = text;
        }
        self.clearButton.Visibility = text.Length == 0 ? Visibility.Collapsed : Visibility.Visible;
        self.TextChanged?.Invoke(self, text);
    }
}
