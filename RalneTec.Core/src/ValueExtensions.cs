/*
 * Extension helpers for Mode and Purpose. Id returns the enum's raw string from RawValues, and
 * Mode also gains active/away checks and a family grouping.
 */
namespace RalneTec.Core;

public static class ModeExtensions
{
    public static string Id(this Mode mode) => RawValues.RawValue(mode);

    public static bool IsActive(this Mode mode) => mode is Mode.Typing or Mode.Clicking or Mode.Scrolling or Mode.Navigating;
    public static bool IsAway(this Mode mode) => mode is Mode.Absent or Mode.Idle;

    /// <summary>
    /// Typing and clicking count as producing, scrolling and navigating as consuming; away and
    /// other modes have no family.
    /// </summary>
    public static ModeFamily? Family(this Mode mode) => mode switch
    {
        Mode.Typing or Mode.Clicking => ModeFamily.Producing,
        Mode.Scrolling or Mode.Navigating => ModeFamily.Consuming,
        _ => null,
    };
}

public static class PurposeExtensions
{
    public static string Id(this Purpose purpose) => RawValues.RawValue(purpose);
}
