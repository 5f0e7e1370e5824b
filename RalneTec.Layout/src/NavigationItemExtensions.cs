/*
 * Maps each NavigationItem to a lowercase identifier, a display title and a system image name, and
 * lists the items shown in the sidebar. In every switch the discard arm covers Account and any
 * other value, so unnamed values map to the account strings.
 */
using System.Collections.Generic;

using RalneTec.Components;

namespace RalneTec.Layout;

public static class NavigationItemExtensions
{
    public static string RawValue(this NavigationItem item) => item switch
    {
        NavigationItem.Activity => "activity",
        NavigationItem.Trends => "trends",
        NavigationItem.Stats => "stats",
        NavigationItem.Settings => "settings",
        _ => "account"
    };
    /// <summary>
    /// Id returns RawValue unchanged, so the two always match.
    /// </summary>
    public static string Id(this NavigationItem item) => item.RawValue();
    public static string Title(this NavigationItem item) => item switch
    {
        NavigationItem.Activity => "Activity",
        NavigationItem.Trends => "Trends",
        NavigationItem.Stats => "Stats",
        NavigationItem.Settings => "Settings",
        _ => "Account"
    };

    public static string SystemImage(this NavigationItem item) => item switch
    {
        NavigationItem.Activity => "waveform.path.ecg",
        NavigationItem.Trends => "chart.line.uptrend.xyaxis",
        NavigationItem.Stats => "chart.bar.doc.horizontal",
        NavigationItem.Settings => "gearshape",
        _ => "person.crop.circle"
    };

    /// <summary>
    /// Holds four items in display order; Account is left out.
    /// </summary>
    public static IReadOnlyList<NavigationItem> SidebarItems { get; } =
        [NavigationItem.Activity, NavigationItem.Trends, NavigationItem.Stats, NavigationItem.Settings];
}
