namespace RalneTec.Algorithm;

using System.Collections.Generic;
using RalneTec.Core;

// Windows reference table content as plain data, isolated so well-known-app guesses stay separate
// from the inference rules in PurposeResolver itself.
internal static class WindowsPurposeTableEntries
{
    // Signing evidence groups come from the built-in signing-information catalog; display names stay
    // on their curated overrides. Overrides apply before groups within a step, so a curated entry both bypasses group
    // resolution and keeps its remapped group out of the per-step group budget.
    public static readonly IReadOnlyList<(IReadOnlyList<string> Apps, PurposeEntry Entry)> Apps =
    [
        // Music curated overrides for publishers that exhausted the three-group budget.
        (["Apple Music", "AppleMusic", "iTunes", "Apple Podcasts", "ApplePodcasts"], ShippedPurposeGroups.Music),

        // The browser applies web content inference above this step.
        (["chrome", "msedge", "brave", "Vivaldi", "Opera Internet Browser", "Opera"], PurposeEntry.Any),

        // Development tool curated overrides.
        (["Windows Terminal", "WindowsTerminal", "wt", "Command Prompt", "Windows Command Processor", "cmd", "Windows PowerShell", "PowerShell", "PowerShell 7", "pwsh", "Microsoft Visual Studio", "Microsoft Visual Studio 2022", "devenv", "sublime_text"], ShippedPurposeGroups.DeveloperTool),

        // Microsoft Office curated overrides remap excluded PowerPoint from Suite to a more specific group.
        (["POWERPNT"], PurposeEntry.Only(Purpose.Design)),

        // Desktop curated overrides protect working display names before signing evidence applies.
        (["Microsoft Outlook", "Outlook", "olk"], PurposeEntry.Only(Purpose.Communicate)),
        (["Zoom Workplace", "Zoom Meetings", "Zoom", "ms-teams", "Teams"], PurposeEntry.Only(Purpose.Meet)),
        (["Microsoft To Do", "Todo"], PurposeEntry.Only(Purpose.Plan)),

        // Shell launchers and language tools remain Any: their purpose depends on the file target.
        (["PowerToys Run", "PowerToys.PowerLauncher", "Flow Launcher", "Flow.Launcher", "SearchHost", "SearchApp", "Search", "Start"], PurposeEntry.Any),

        // File and settings tools curated overrides prevent Microsoft Desktop and system signing from
        // outweighing their administrative purpose.
        (["Windows Explorer", "File Explorer", "explorer", "Settings", "SystemSettings", "Task Manager", "Taskmgr", "Photos"], PurposeEntry.Only(Purpose.Utility)),

        // RalneTec's own package Publisher does not match its bundle identifier, so name-based inference
        // alone is insufficient.
        (["RalneTec", "QBW", "QBW32"], PurposeEntry.Only(Purpose.Utility)),

        // Apps that justify Human Input without a passive Mode
        (["WINWORD"], PurposeEntry.Only(Purpose.Write)),

        // Keep-awake tool curated overrides.
        (["PowerToys Awake", "PowerToys.Awake", "Caffeine", "caffeine64", "caffeine32", "Mouse Jiggler", "MouseJiggler"], ShippedPurposeGroups.KeepAwake)
    ];

    /// <summary>
    /// No host entries are defined for Windows; the list stays empty rather than null.
    /// </summary>
    public static readonly IReadOnlyList<(IReadOnlyList<string> Hosts, PurposeEntry Entry)> Hosts = [];
}
