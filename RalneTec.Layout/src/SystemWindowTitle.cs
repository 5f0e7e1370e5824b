/*
 * Sets a window's title and keeps its icon and title bar in step with the app theme. Apply sets
 * both at once and again whenever ThemePalette.Changed fires, until the window closes.
 * UseDarkTitleBar switches the native title bar through the DWM.
 */
using System;

using System.Windows;

using System.Runtime.InteropServices;

using System.Windows.Interop;


using RalneTec.Components;

namespace RalneTec.Layout;

/// <summary>
/// Provides native window chrome details for WPF shells and dialogs.
/// </summary>
public static class SystemWindowTitle
{
    /// <summary>
    /// Attribute id passed to DwmSetWindowAttribute to select the immersive dark-mode title bar.
    /// </summary>
    private const int ImmersiveDarkModeAttribute = 20;

    [DllImport("dwmapi.dll", PreserveSig = true)]
    private static extern int DwmSetWindowAttribute(nint window, int attribute, ref int value, int size);

    public static void Apply(Window window, string title)
    {
        window.Title = title;
        // Without a native handle UseDarkTitleBar does nothing, so the theme is applied again once
        // the handle exists.
        if (new WindowInteropHelper(window).Handle == nint.Zero) window.SourceInitialized += (_, _) => Apply();
        Apply();
        ThemePalette.Changed -= ApplyThemeChange;
        ThemePalette.Changed += ApplyThemeChange;
        // Detaching on close stops the static event from calling into a closed window.
        window.Closed += (_, _) => ThemePalette.Changed -= ApplyThemeChange;

        void Apply()
        {
            window.Icon = AppIcons.WindowIcon(ThemePalette.IsDark);
            UseDarkTitleBar(window, ThemePalette.IsDark);
        }

        void ApplyThemeChange(object? sender, EventArgs arguments) => Apply();
    }

    public static void UseDarkTitleBar(Window window, bool isDark)
    {
        var handle = new WindowInteropHelper(window).Handle;
        if (handle == nint.Zero) return;
        var value = isDark ? 1 : 0;
        // Passes 1 to turn dark mode on and 0 to turn it off; the HRESULT is discarded, so a
        // failing call leaves the title bar as it was.
        _ = DwmSetWindowAttribute(handle, ImmersiveDarkModeAttribute, ref value, sizeof(int));
    }
}
