using System.Windows;
using System.Windows.Controls;

namespace RalneTec.Components;

/// <summary>Back and forward chevrons around the shown period's label; forward is off at the latest period.</summary>
public sealed class PeriodNavigator : Decorator
{
    private readonly TextBlock labelText = TextStyles.Text(string.Empty, TextStyle.Callout).MonospacedDigits();
    private readonly IconButton forward;

    public PeriodNavigator(string label, bool canGoForward, Action goBack, Action goForward)
    {
        ThemePalette.Install();
        // A minimum width keeps the chevrons from shifting as the label changes length.
        labelText.MinWidth = 110;
        labelText.TextAlignment = TextAlignment.Center;
        forward = new IconButton("chevron.right", "Next period", goForward);
        Label = label;
        CanGoForward = canGoForward;
        Child = new HStack(4, new IconButton("chevron.left", "Previous period", goBack), labelText, forward);
    }

    public string Label
    {
        get => labelText.Text;
        set => labelText.Text = value;
    }

    public bool CanGoForward
    {
        get => forward.IsEnabled;
        set => forward.IsEnabled = value;
    }
}
