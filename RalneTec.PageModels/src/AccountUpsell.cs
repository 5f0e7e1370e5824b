/*
 * Decides whether to prompt a signed-out user who has not opted out to create an account. Usage
 * counts tracked minutes since the last dismissal, or over all history if the prompt was never
 * dismissed. ShouldShow compares that usage with the first threshold, or with the larger one once
 * a dismissal is recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalneTec.Core;

namespace RalneTec.PageModels;

public static class AccountUpsell
{
    public const int ActiveDayMinimumTrackedMinutes = 60;
    public static readonly AccountUpsellUsage FirstThreshold = new AccountUpsellUsage(360, 2);
    public static readonly AccountUpsellUsage AfterDismissalThreshold = new AccountUpsellUsage(6000, 21);

    public static bool IsEligible(bool isSignedIn, AppSettings settings)
    {
        return !isSignedIn && !settings.HasOptedOutOfAccountUpsell;
    }

    public static DateTimeOffset CountingStart(AppSettings settings)
    {
        return settings.AccountUpsellDismissedAt ?? DateTimeOffset.MinValue;
    }

    public static AccountUpsellUsage Threshold(AppSettings settings)
    {
        return settings.AccountUpsellDismissedAt.HasValue ? AfterDismissalThreshold : FirstThreshold;
    }

    public static AccountUpsellUsage Usage(IEnumerable<SessionMinute> of, DateTimeOffset since, Calendar calendar)
    {
        // Minutes are keyed by their start time in a set, so duplicate rows for the same minute
        // count once. A day is active when it holds at least 60 of these distinct minutes, grouped
        // by the calendar's start of day.
        var minutes = of
            .Select(minute => minute.MinuteStart)
            .Where(start => start >= since)
            .ToHashSet();
        var activeDays = minutes
            .GroupBy(calendar.StartOfDay)
            .Count(day => day.Count() >= ActiveDayMinimumTrackedMinutes);
        return new AccountUpsellUsage(minutes.Count, activeDays);
    }

    public static bool ShouldShow(bool isSignedIn, AppSettings settings, AccountUpsellUsage usage)
    {
        return IsEligible(isSignedIn, settings) && usage.Meets(Threshold(settings));
    }
}
