using RalneTec.ComponentModels;
using RalneTec.Core;

namespace RalneTec.PageModels;

/// <summary>
/// A period's stats laid out as the three time-scope sections of the Stats page: <b>Time</b> (how
/// the time is spent), <b>Focus</b> (locked-in is reached), <b>Habits</b> (when and how).
/// </summary>
/// <remarks>
/// <para>
/// Built once by <see cref="StatsTiles.Sections"/> and handed to the Stats page, which iterates
/// these lists to render the cards. Doing the laying-out here keeps the page a dumb renderer.
/// </para>
/// <para>
/// Each section is a <see cref="EquatableList{T}"/> so two builds over the same stats compare equal
/// and the page skips a redundant bind.
/// </para>
/// </remarks>
/// <param name="Time">Presence, work, breaks, calls, and the typical-workday tiles.</param>
/// <param name="Focus">Locked-in, streaks, productive / deep-in-thought hours, chaos, and app switches.</param>
/// <param name="Habits">Peak productivity hour, lock-in hour, busiest weekday, producing share, intensity, characters typed.</param>
/// <param name="Modes">The mode's bar chart (Work / Entertainment / Browsing / Utilities / Other), largest first.</param>
/// <param name="Purposes">The purpose's bar chart (Creation / Consumption), each in its colour, largest first.</param>
/// <param name="Apps">The apps that used the most time, busiest first.</param>
public sealed record StatsSections(
    EquatableList<StatTileModel> Time,
    EquatableList<StatTileModel> Focus,
    EquatableList<StatTileModel> Habits,
    EquatableList<ShareBar> Modes,
    EquatableList<ShareBar> Purposes,
    EquatableList<ShareBar> Apps)
{
    /// <summary>Sections with no content; the first render before any stats have loaded draws nothing (matching the list's empty state).</summary>
    public static readonly StatsSections Empty = new(
        [],
        [],
        [],
        [],
        [],
        []);
}
