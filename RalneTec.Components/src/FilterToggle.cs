/*
 * A compact toggle button whose IsOn property mirrors IsChecked in both directions and binds
 * two-way by default. Checking or unchecking sets IsOn. A change to IsOn sets IsChecked only when
 * it differs, which stops the two from feeding each other endlessly, and then raises IsOnChanged.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace RalneTec.Components;

public sealed class FilterToggle : ToggleButton
{
    public static readonly DependencyProperty IsOnProperty = DependencyProperty.Register(
        nameof(IsOn),
        typeof(bool),
        typeof(FilterToggle),
        new FrameworkPropertyMetadata(
            false,
            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            OnIsOnChanged));

    public FilterToggle()
        : this(string.Empty, false)
    {
    }

    public FilterToggle(string title, bool isOn)
    {
        ThemePalette.Install();
        // The button takes the theme's ToggleButton style by resource reference.
        SetResourceReference(StyleProperty, typeof(ToggleButton));

        Content = title;
        IsOn = isOn;
        // IsOn false matches the default and fires no change callback, so IsChecked is also set
        // directly.
        IsChecked = isOn;
        FontSize = 12;
        Padding = new Thickness(9, 2, 9, 3);
        MinHeight = 0;
        MinWidth = 0;
        Checked += (_, _) => IsOn = true;
        Unchecked += (_, _) => IsOn = false;
    }

    public event EventHandler<bool>? IsOnChanged;

    public string Title
    {
        // Returns an empty string when Content is not a string.
        get => Content as string ?? string.Empty;
        set => Content = value;
    }

    public bool IsOn
    {
        get => (bool)GetValue(IsOnProperty);
        set => SetValue(IsOnProperty, value);
    }

    private static void OnIsOnChanged(DependencyObject element, DependencyPropertyChangedEventArgs arguments)
    {
        var toggle = (FilterToggle)element;
        var value = (bool)arguments.NewValue;
        if (toggle.IsChecked != value)
        {
            toggle.IsChecked = value;
        }

        // Raised on every IsOn change, including those caused by the user clicking the button.
        toggle.IsOnChanged?.Invoke(toggle, value);
    }
}
