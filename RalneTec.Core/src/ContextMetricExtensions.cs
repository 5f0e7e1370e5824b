namespace RalneTec.Core;
public static class ContextMetricExtensions
{
    /// <summary>
    /// Input activity is always recorded and cannot be switched off: observed seconds, the activity
    /// bars and the modes rest on it.
    /// </summary>
    public static bool CanBeDisabled(this ContextMetric metric) => metric switch
        {
        ContextMetric.InputActivity => false,
        _ => true
    };

    public static string DisplayName(this ContextMetric metric) => metric switch
        {
        ContextMetric.KeyPresses => "Key presses",
        ContextMetric.ModifierPresses => "Modifier presses",
        ContextMetric.Clicks => "Clicks",
        ContextMetric.Drags => "Drags",
        ContextMetric.ScrollTicks => "Scroll ticks",
        ContextMetric.MouseDistance => "Mouse distance",
        ContextMetric.PasteboardChanges => "Clipboard changes",
        ContextMetric.InputActivity => "Input activity",
        ContextMetric.FocusedRole => "Focused element role",
        ContextMetric.CharactersAdded => "Characters added",
        ContextMetric.ForegroundAudio => "Foreground audio",
        ContextMetric.ForegroundVideo => "Foreground video",
        _ => throw new ArgumentOutOfRangeException(nameof(metric), metric, null)
    };
}
