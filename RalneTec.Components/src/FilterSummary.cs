/*
 * Shows filter text as a one-line secondary caption. When a reset action is set, it adds a dot
 * separator and a "Reset" link. Text and OnReset are dependency properties, and each constructor
 * sets them before calling Refresh.
 */
using System.Windows;

namespace RalneTec.Components;

public sealed class FilterSummary : ComponentView
{
    public static readonly DependencyProperty TextProperty =
        Property<FilterSummary, string>(nameof(Text), string.Empty);

    public static readonly DependencyProperty OnResetProperty =
        Property<FilterSummary, Action?>(nameof(OnReset), null);

    public FilterSummary()
    {
        Refresh();
    }

    public FilterSummary(string text, Action? onReset = null)
    {
        // Both values are assigned before Refresh so that the first build shows them.
        Text = text;
        OnReset = onReset;
        Refresh();
    }

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public Action? OnReset
    {
        get => (Action?)GetValue(OnResetProperty);
        set => SetValue(OnResetProperty, value);
    }

    protected override UIElement Build()
    {
        var text = TextStyles.OneLine(TextStyles.SecondaryCaptionStyle(TextStyles.Text(Text, TextStyle.Body)));
        // Without a reset action, only the text is shown, with no separator or link.
        if (OnReset is not { } onReset)
        {
            return new HStack(4, text);
        }

        // The link invokes the action captured when this tree was built.
        return new HStack(
            4,
            text,
            TextStyles.SecondaryCaptionStyle(TextStyles.Text("·", TextStyle.Body)),
            new LinkButton("Reset", onReset));
    }
}
