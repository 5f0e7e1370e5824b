using System.ComponentModel;
using RalneTec.Core;

namespace RalneTec.AppUpdateControl;

/// <summary>
/// Whether the backend still accepts this app version. Sync stops and the account page asks for an
/// update while <see cref="UpdateRequired"/> is set.
/// </summary>
public sealed class UpdateControl : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    public bool UpdateRequired { get; private set; }

    /// <summary>The oldest version the backend last reported accepting; null until it reports one.</summary>
    public string? MinimumAppVersion { get; private set; }

    /// <summary>Why an update is required; null when none is.</summary>
    public string? Message { get; private set; }

    /// <summary>
    /// Records the backend's minimum version and requires an update when <see cref="AppConfig.AppVersion"/>
    /// is older. A null or unchanged minimum leaves everything as it is.
    /// </summary>
    public void NoteMinimumAppVersion(string? minimumAppVersion)
    {
        if (minimumAppVersion == null || minimumAppVersion == MinimumAppVersion)
        {
            return;
        }

        MinimumAppVersion = minimumAppVersion;
        UpdateRequired = IsOlder(AppConfig.AppVersion, minimumAppVersion);
        Message = UpdateRequired
            ? $"RalneTec {minimumAppVersion} or later is required — update to resume syncing. Activity keeps logging locally."
            : null;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
    }

    /// <summary>Requires an update, as the backend said in <paramref name="message"/>.</summary>
    public void NoteUpdateRequired(string message)
    {
        Message = message;
        UpdateRequired = true;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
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
            int difference = left.ElementAtOrDefault(index) - right.ElementAtOrDefault(index);
            if (difference != 0)
            {
                return difference < 0;
            }
        }

        return false;
    }

    private static int[] Parts(string version) =>
        version.Split('.').Select(part => int.TryParse(part, out int number) ? number : 0).ToArray();
}
