using RalneTec.Core;
namespace RalneTec.PageModels;
/// <summary>Usage figures for the sign-in callout: tracked minutes and active days.
/// </summary>
public readonly record struct AccountUpsellUsage(int TrackedMinutes, int ActiveDayCount)
{
    /// <summary>True when both figures reach the threshold's.</summary>
    public bool Meets(AccountUpsellUsage threshold) =>
        TrackedMinutes >= threshold.TrackedMinutes && ActiveDayCount >= threshold.ActiveDayCount;
}
