/*
 * Maps modes, purposes, meters and row types to platform-neutral colors and display labels. Each
 * switch ends in a discard arm, so any value without its own case still gets a color or label.
 */
using RalneTec.Core;

namespace RalneTec.ComponentModels;

public static class Palette
{
    public static readonly PaletteColor Activity = PaletteColor.Blue;

    /// <summary>
    /// Modes without their own case, including values outside the listed members, get
    /// QuaternaryLabel.
    /// </summary>
    public static PaletteColor Color(Mode mode) => mode switch
    {
        Mode.Typing => PaletteColor.Blue,
        Mode.Pausing => PaletteColor.Purple,
        Mode.Navigating => PaletteColor.Teal,
        Mode.Clicking => PaletteColor.Brown,
        Mode.Watching => PaletteColor.Yellow,
        Mode.Talking => PaletteColor.Red,
        Mode.Idle => PaletteColor.SystemGray,
        Mode.Scrolling => PaletteColor.TertiaryLabel,
        _ => PaletteColor.QuaternaryLabel
    };

    /// <summary>
    /// Unknown gets TertiaryLabel, and any purpose without its own case gets QuaternaryLabel.
    /// </summary>
    public static PaletteColor Color(Purpose purpose) => purpose switch
    {
        Purpose.Build => PaletteColor.Green,
        Purpose.Design => PaletteColor.Teal,
        Purpose.Write => PaletteColor.Mint,
        Purpose.Communicate => PaletteColor.Pink,
        Purpose.Meet => PaletteColor.Red,
        Purpose.Plan => PaletteColor.Indigo,
        Purpose.Research => PaletteColor.SystemGray,
        Purpose.Learn => PaletteColor.Orange,
        Purpose.Review => PaletteColor.Purple,
        Purpose.Analyze => PaletteColor.Brown,
        Purpose.Admin => PaletteColor.RedOrange,
        Purpose.Entertainment => PaletteColor.Yellow,
        Purpose.Browse => PaletteColor.Blue,
        Purpose.Utility => PaletteColor.Cyan,
        Purpose.Unknown => PaletteColor.TertiaryLabel,
        _ => PaletteColor.QuaternaryLabel
    };

    /// <summary>
    /// LockedIn, Productivity and DeepInThought have their own colors, and every other meter falls
    /// to Yellow. This matches the "Chaos" label fallback below.
    /// </summary>
    public static PaletteColor Color(Meter meter) => meter switch
    {
        Meter.LockedIn => PaletteColor.RedOrange,
        Meter.Productivity => PaletteColor.Green,
        Meter.DeepInThought => PaletteColor.Purple,
        _ => PaletteColor.Yellow
    };

    /// <summary>
    /// System has no arm of its own, so it reaches the discard and gets SystemGray.
    /// </summary>
    public static PaletteColor Color(TableRowType rowType) => rowType switch
    {
        TableRowType.App => PaletteColor.Blue,
        TableRowType.Window => PaletteColor.Teal,
        _ => PaletteColor.SystemGray
    };

    /// <summary>
    /// The label is the enum member name as written, such as "Typing", with no spacing or
    /// translation.
    /// </summary>
    public static string Label(Mode mode) => mode.ToString();

    /// <summary>
    /// Returns the enum member name unchanged, so multiword purposes show with no spacing.
    /// </summary>
    public static string Label(Purpose purpose) => purpose.ToString();

    /// <summary>
    /// Hand-written labels give spacing and hyphens. Any meter without its own case shows as
    /// "Chaos".
    /// </summary>
    public static string Label(Meter meter) => meter switch
    {
        Meter.LockedIn => "Locked-in",
        Meter.Productivity => "Productivity",
        Meter.DeepInThought => "Deep in thought",
        _ => "Chaos"
    };

    /// <summary>
    /// Returns the member name, for example "Window".
    /// </summary>
    public static string Label(TableRowType rowType) => rowType.ToString();
}
