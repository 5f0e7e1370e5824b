using Microsoft.Win32;

namespace RalneTec.App;

/// <summary>
/// Registers the app as the current user's handler for its callback URL scheme, so a
/// callback URL starts the app, or reaches the running copy through
/// <see cref="SingleInstance"/>.
/// </summary>
internal static class UrlSchemeRegistration
{
    /// <summary>
    /// Writes the scheme's handler under HKEY_CURRENT_USER; repeating it only rewrites the same
    /// values, pointing them at this executable.
    /// </summary>
    public static void Register(string scheme, string displayName, string? executablePath)
    {
        // Without a known executable there is nothing to register.
        if (executablePath is null) return;
        using var key = Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + scheme);
        key.SetValue(string.Empty, "URL:" + displayName);
        key.SetValue("URL Protocol", string.Empty);
        using var command = key.CreateSubKey(@"shell\open\command");
        command.SetValue(string.Empty, "\"" + executablePath + "\" \"%1\"");
    }
}
