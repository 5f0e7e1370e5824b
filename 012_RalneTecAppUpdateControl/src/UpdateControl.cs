using System.ComponentModel;
using System.Runtime.CompilerServices;
using RalneTec.Core;

namespace RalneTec.AppUpdateControl;

/// <summary>
/// Whether the backend still accepts this app version. Sync stops and the account page asks for an
/// update while <see cref="UpdateRequired"/> is set.
/// </summary>
public sealed class UpdateControl : INotifyPropertyChanged
{
    private bool updateRequired;
    private string? minimumAppVersion;
    private string? message;

    public event PropertyChangedEventHandler? PropertyChanged;

    public bool UpdateRequired
    {
        get => updateRequired;
        private set => Set(ref updateRequired, value);
    }

    /// <summary>The oldest version the backend last reported accepting; null until it reports one.</summary>
    public string? MinimumAppVersion
    {
        get => minimumAppVersion;
        private set => Set(ref minimumAppVersion, value);
    }

    /// <summary>Why an update is required; null when none is.</summary>
    public string? Message
    {
        get => message;
        private set => Set(ref message, value);
    }

    /// <summary>
    /// Records the backend's minimum version and requires an update when <see cref="AppConfig.AppVersion"/>
    /// is older. A null minimum leaves everything as it is.
    /// </summary>
    public void NoteMinimumAppVersion(string? minimumAppVersion)
    {
        if (minimumAppVersion == null)
        {
            return;
        }

        MinimumAppVersion = minimumAppVersion;
        bool required = IsOlder(AppConfig.AppVersion, minimumAppVersion);
        Message = required
            ? $"RalneTec {minimumAppVersion} or later is required — update to resume syncing. Activity keeps logging locally."
            : null;
        UpdateRequired = required;
    }

    /// <summary>Requires an update, as the backend said in <paramref name="message"/>.</summary>
    public void NoteUpdateRequired(string message)
    {
        Message = message;
        UpdateRequired = true;
    }

    /// <summary>
    /// Compares dotted versions numerically, part by part, so 1.10 is newer than 1.9. A missing
    /// or non-numeric part counts as 0.
    /// </summary>
    internal static bool IsOlder(string version, string than)
    {
        int[] left = Parts(version);
        int[] right = Parts(than);
        for (int index = 0; index < Math.Max(left.Length, right.Length); index++)
        {
            int a = index < left.Length ? left[index] : 0;
            int b = index < right.Length ? right[index] : 0;
            if (a != b)
            {
                return a < b;
            }
        }

        return false;
    }

    private static int[] Parts(string version) =>
        version.Split('.').Select(part => int.TryParse(part, out int number) ? number : 0).ToArray();

    private void Set<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        // Equal values raise no PropertyChanged.
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return;
        }

        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
