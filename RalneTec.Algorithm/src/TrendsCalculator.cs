/*
 * Turns per-minute records into trend summaries: bucketed counts by mode and purpose, meter scores
 * per bucket, an hour-of-day rhythm, personal bests across days, and text recommendations. Buckets
 * and MeterBuckets both cut a period into calendar-stepped intervals with BucketIntervals and
 * place each minute with BucketIndex. The remaining methods work on lists of per-day minute lists
 * and combine results from StreakCalculator and MeterCalculator. Every method is static and keeps
 * no state between calls, so they can be called in any order.
 */
namespace RalneTec.Algorithm;

using System.Globalization;

using RalneTec.Core;

using Calendar = RalneTec.Core.Calendar;

public static class TrendsCalculator
{
    /// <summary>
    /// Asks the calendar for the interval of the range's period unit that contains the instant. If
    /// the calendar returns none, the day containing the instant is used instead.
    /// </summary>
    public static DateInterval Period(TrendRange @for, DateTimeOffset containing, Calendar calendar)
    {
        var container = calendar.DateInterval(@for.PeriodComponent(), containing);

        if (container is not null)
        {
            return container.Value;
        }

        return DayBoundaries.Day(containing, calendar);
    }

    /// <summary>
    /// The two count lists are parallel to the intervals by index. Every interval yields a bucket,
    /// even one that received no minutes. Minutes outside all intervals are dropped.
    /// </summary>
    public static IReadOnlyList<TrendBucket> Buckets(IReadOnlyList<DerivedMinute> minutes, TrendRange range, DateInterval period, DateTimeOffset now, Calendar calendar)
    {
        var intervals = BucketIntervals(range, period, now, calendar);
        var minutesByMode = intervals.Select(_ => new Dictionary<Mode, int>()).ToList();
        var minutesByPurpose = intervals.Select(_ => new Dictionary<Purpose, int>()).ToList();

        foreach (var minute in minutes)
        {
            if (BucketIndex(intervals, minute) is not int index)
            {
                continue;
            }

            // GetValueOrDefault yields 0 for a mode not seen yet in this bucket, so the first such
            // minute stores 1.
            minutesByMode[index][minute.Mode] = minutesByMode[index].GetValueOrDefault(minute.Mode) + 1;
            minutesByPurpose[index][minute.Purpose] = minutesByPurpose[index].GetValueOrDefault(minute.Purpose) + 1;
        }

        return intervals.Select((interval, index) => new TrendBucket(interval.Start, interval.End, minutesByMode[index], minutesByPurpose[index])).ToList();
    }

    /// <summary>
    /// Works like Buckets, but Absent minutes are dropped before bucketing. Each bucket's remaining
    /// minutes are reduced to meter scores.
    /// </summary>
    public static IReadOnlyList<MeterTrendBucket> MeterBuckets(IReadOnlyList<DerivedMinute> minutes, TrendRange range, DateInterval period, DateTimeOffset now, Calendar calendar)
    {
        var intervals = BucketIntervals(range, period, now, calendar);
        var presentMinutes = intervals.Select(_ => new List<DerivedMinute>()).ToList();

        foreach (var minute in minutes)
        {
            if (minute.Mode == Mode.Absent)
            {
                continue;
            }

            if (BucketIndex(intervals, minute) is not int index)
            {
                continue;
            }

            presentMinutes[index].Add(minute);
        }

        return intervals.Select((interval, index) => new MeterTrendBucket(interval.Start, interval.End, MeterScores(presentMinutes[index]))).ToList();
    }

    /// <summary>
    /// For each meter, gathers the Fill values of the minutes that have one, averages them and
    /// converts the mean to a score. When MeterCalculator.Mean yields no value, the meter is left
    /// out, so a missing key means no data rather than zero.
    /// </summary>
    internal static Dictionary<Meter, double> MeterScores(IReadOnlyList<DerivedMinute> minutes)
    {
        var scores = new Dictionary<Meter, double>();

        foreach (var meter in Enum.GetValues<Meter>())
        {
            var values = new List<double>();

            foreach (var minute in minutes)
            {
                if (minute.Meters.Fill(meter) is not double value)
                {
                    continue;
                }

                values.Add(value);
            }

            if (MeterCalculator.Mean(values) is double average)
            {
                scores[meter] = MeterCalculator.Score(average);
            }
        }

        return scores;
    }

    /// <summary>
    /// Steps forward from the period start by one bucket unit at a time. It stops at the period end
    /// or at now, so no buckets start in the future. For example, a seven-day period with day
    /// buckets and now halfway through its third day gives three one-day intervals. The third still
    /// runs to the end of that day, because only interval starts are checked against now.
    /// </summary>
    internal static IReadOnlyList<DateInterval> BucketIntervals(TrendRange range, DateInterval period, DateTimeOffset now, Calendar calendar)
    {
        var intervals = new List<DateInterval>();
        var start = period.Start;

        while (start < period.End && start < now)
        {
            // If the calendar cannot step, the period end becomes the boundary, so one final
            // interval closes the period.
            var next = calendar.Date(range.BucketComponent(), 1, start) ?? period.End;

            // A step that does not move forward would loop forever. Breaking keeps the intervals
            // built so far.
            if (next <= start)
            {
                break;
            }

            // Clipping stops the last interval from running past the period end.
            intervals.Add(new DateInterval(start, MediaCoverage.Min(next, period.End)));
            start = next;
        }

        return intervals;
    }

    /// <summary>
    /// Gives, for each hour of the day, the average number of active minutes per day, the mean
    /// intensity per active minute and the average number of locked-in streak starts per day. For
    /// example, with two days whose hour 9 holds 30 and 50 active minutes and a total intensity of
    /// 40, hour 9 reports 40 minutes and an intensity of 0.5.
    /// </summary>
    public static IReadOnlyList<DailyRhythmPoint> DailyRhythm(IReadOnlyList<IReadOnlyList<DerivedMinute>> days, Calendar calendar)
    {
        const int HOURS = TimeUnits.HoursPerDay;
        var activeMinutes = new int[HOURS];
        var intensitySum = new double[HOURS];
        var streakStarts = new int[HOURS];

        foreach (var day in days)
        {
            foreach (var minute in day)
            {
                if (!minute.Mode.IsActive())
                {
                    continue;
                }

                var hour = calendar.GetComponent(Calendar.Component.Hour, minute.MinuteStart);

                activeMinutes[hour]++;
                intensitySum[hour] += minute.Intensity;
            }

            // A streak counts only toward the hour in which it starts, even if it runs into later
            // hours.
            foreach (var streak in StreakCalculator.LockedInStreaks(day))
            {
                var hour = calendar.GetComponent(Calendar.Component.Hour, streak.Start);

                streakStarts[hour]++;
            }
        }

        // Day averages divide by every supplied day, including days with no activity. With no
        // days, all 24 points are still returned with zeros.
        var dayCount = (double)days.Count;

        return Enumerable.Range(0, HOURS).Select(hour => new DailyRhythmPoint(hour, dayCount > 0 ? activeMinutes[hour] / dayCount : 0, activeMinutes[hour] > 0 ? intensitySum[hour] / activeMinutes[hour] : 0, dayCount > 0 ? streakStarts[hour] / dayCount : 0)).ToList();
    }

    /// <summary>
    /// Gives six entries in a fixed order, each found by Best except the active-day streak. An
    /// empty input yields an empty list, because Best reads the first day.
    /// </summary>
    public static IReadOnlyList<PersonalBest> PersonalBests(IReadOnlyList<(DateTimeOffset Day, IReadOnlyList<DerivedMinute> Minutes)> days, Calendar calendar)
    {
        if (days.Count == 0)
        {
            return [];
        }

        // LongestLockedInStreak returns an int, and the lambda lets it fit Best's double-valued
        // selector.
        var streak = Best(days, minutes => LongestLockedInStreak(minutes));
        var lockedInDay = Best(days, minutes => StreakCalculator.LockedInMinutes(minutes));
        var productive = Best(days, MeterCalculator.ProductivityHours);
        var deepInThought = Best(days, MeterCalculator.DeepInThoughtHours);
        var active = Best(days, minutes => MeterCalculator.ActiveMinutes(minutes));
        // MaxBy returns null when there are no streaks. The entry then reads "0 days" with no
        // date.
        var activeStreak = StreakCalculator.ActiveDayStreaks(days, calendar).MaxBy(streak => streak.Days);

        return
        [
            new PersonalBest("longest-locked-in-streak", "Longest locked-in streak", DurationLabel((int)streak.Value), streak.Day),
            new PersonalBest("most-locked-in-time", "Most locked-in time in a day", DurationLabel((int)lockedInDay.Value), lockedInDay.Day),
            new PersonalBest("highest-productivity-day", "Highest productivity day", PrintfOneDecimal(productive.Value) + " h", productive.Day),
            new PersonalBest("most-deep-in-thought-time", "Most time deep in thought", PrintfOneDecimal(deepInThought.Value) + " h", deepInThought.Day),
            new PersonalBest("most-active-time", "Most active time in a day", DurationLabel((int)active.Value), active.Day),
            new PersonalBest("longest-active-day-streak", "Longest active-day streak", DayCountLabel(activeStreak?.Days ?? 0), activeStreak?.LastDay),
        ];
    }

    internal static string DayCountLabel(int days) => days == 1 ? "1 day" : Invariant($"{days} days");

    /// <summary>
    /// Examples: 45 gives "45m", 120 gives "2h", 125 gives "2h 5m", and 0 gives "0m".
    /// </summary>
    internal static string DurationLabel(int minutes)
    {
        var hours = minutes / 60;
        var remainder = minutes % 60;

        if (hours == 0)
        {
            return Invariant($"{remainder}m");
        }

        if (remainder != 0)
        {
            return Invariant($"{hours}h {remainder}m");
        }

        return Invariant($"{hours}h");
    }

    /// <summary>
    /// Returns nothing unless enough days count as active. Otherwise it runs each check in a fixed
    /// order.
    /// </summary>
    public static IReadOnlyList<Recommendation> Recommendations(IReadOnlyList<(DateTimeOffset Day, IReadOnlyList<DerivedMinute> Minutes)> days, Calendar calendar)
    {
        if (days.Count(entry => StreakCalculator.IsActiveDay(entry.Minutes)) < Weights.RecommendationMinimumActiveDays)
        {
            return [];
        }

        var minutes = days.Select(entry => entry.Minutes).ToList();

        // Checks that do not apply return null, and OfType removes those nulls.
        return new[] { MeetingsInPeakHours(minutes, calendar), FewerContextSwitches(minutes), BatchAdmin(minutes), TakeBreaks(minutes) }.OfType<Recommendation>().ToList();
    }

    internal static Recommendation? MeetingsInPeakHours(IReadOnlyList<IReadOnlyList<DerivedMinute>> days, Calendar calendar)
    {
        // Holds at most two hours. When no work minutes exist it is empty, no call minute can
        // match, and the result is null.
        var peakHours = PeakWorkHours(days, calendar);
        var peakHourSet = peakHours.ToHashSet();

        // Counts talking minutes across all days whose hour falls in the peak set.
        var peakCallMinutes = days.SelectMany(day => day).Count(minute => minute.Mode == Mode.Talking && peakHourSet.Contains(calendar.GetComponent(Calendar.Component.Hour, minute.MinuteStart)));

        if (peakCallMinutes < Weights.MeetingMinutesInPeakHoursThreshold)
        {
            return null;
        }

        // Peak hours come back ranked by intensity, so they are sorted again for the label. Hours
        // 14 and 9 read "09:00 and 14:00".
        var label = string.Join(" and ", peakHours.Order().Select(hour => hour.ToString("00", CultureInfo.InvariantCulture) + ":00"));

        return new Recommendation("meetings-in-peak-hours", "Move meetings out of your peak hours", Invariant($"{peakCallMinutes} minutes of calls fell inside ") + label + ", your most productive hours.");
    }

    /// <summary>
    /// Only active minutes with a work purpose count. Hours are ranked by mean intensity, with ties
    /// going to the earlier hour. Hours without work minutes are skipped, which also avoids
    /// dividing by zero.
    /// </summary>
    internal static IReadOnlyList<int> PeakWorkHours(IReadOnlyList<IReadOnlyList<DerivedMinute>> days, Calendar calendar)
    {
        const int HOURS = TimeUnits.HoursPerDay;
        var workMinutes = new int[HOURS];
        var intensitySum = new double[HOURS];

        foreach (var minute in days.SelectMany(day => day))
        {
            if (!minute.Mode.IsActive() || !Weights.WorkPurposes.Contains(minute.Purpose))
            {
                continue;
            }

            var hour = calendar.GetComponent(Calendar.Component.Hour, minute.MinuteStart);

            workMinutes[hour]++;
            intensitySum[hour] += minute.Intensity;
        }

        return Enumerable.Range(0, HOURS).Where(hour => workMinutes[hour] > 0).Select(hour => (Hour: hour, Mean: intensitySum[hour] / workMinutes[hour])).OrderByDescending(entry => entry.Mean).ThenBy(entry => entry.Hour).Take(Weights.PeakProductivityHourCount).Select(entry => entry.Hour).ToList();
    }

    internal static Recommendation? FewerContextSwitches(IReadOnlyList<IReadOnlyList<DerivedMinute>> days)
    {
        // Only days whose mean chaos is strictly above the threshold are considered, and switch
        // pairs are summed over those days alone.
        var fragmentedDays = days.Where(day => MeterCalculator.MeanChaos(day) > Weights.ChaosRecommendationThreshold).ToList();

        if (fragmentedDays.Count == 0)
        {
            return null;
        }

        var switchCounts = new Dictionary<AppPair, int>();

        foreach (var day in fragmentedDays)
        {
            foreach ((var pair, var count) in ContextSwitchCounts(day))
            {
                switchCounts[pair] = switchCounts.GetValueOrDefault(pair) + count;
            }
        }

        // Ties in count are broken by ordinal comparison of the first app and then the second,
        // which keeps the named pairs stable between runs.
        var topPairs = switchCounts.OrderByDescending(entry => entry.Value).ThenBy(entry => entry.Key.First, StringComparer.Ordinal).ThenBy(entry => entry.Key.Second, StringComparer.Ordinal).Take(Weights.NamedContextSwitchPairs).Select(entry => entry.Key.Label).ToList();

        // A fragmented day can have no qualifying app changes, and the sentence is then left out.
        var frequentSwitches = topPairs.Count == 0 ? "" : " Most frequent switches: " + string.Join("; ", topPairs) + ".";

        // The raw threshold is converted to the score scale, so the text matches the scale of
        // displayed meter scores.
        return new Recommendation("fewer-context-switches", "Fewer context switches", Invariant($"{fragmentedDays.Count} day{(fragmentedDays.Count == 1 ? "" : "s")} averaged a chaos ") + "above " + PrintfOneDecimal(MeterCalculator.Score(Weights.ChaosRecommendationThreshold)) + " out of " + Invariant($"{Meters.MaximumScore} across the day.") + frequentSwitches);
    }

    internal static Recommendation? BatchAdmin(IReadOnlyList<IReadOnlyList<DerivedMinute>> days)
    {
        // Uses the single worst day. The count must be strictly above the threshold to trigger the
        // recommendation.
        var worst = days.Count == 0 ? 0 : days.Max(AdminRunCount);

        if (worst <= Weights.AdminRunsRecommendationThreshold)
        {
            return null;
        }

        return new Recommendation("batch-admin", "Batch admin", Invariant($"Admin work was split into up to {worst} separate stretches in one day. ") + "Try grouping it into a single block.");
    }

    internal static Recommendation? TakeBreaks(IReadOnlyList<IReadOnlyList<DerivedMinute>> days)
    {
        var longest = days.Count == 0 ? 0 : days.Max(LongestStretchWithoutBreak);
        // Converts the hour threshold to minutes. A longest run exactly equal to it still triggers
        // the recommendation.
        const double MINUTES_IN_THREE_HOURS = 60 * Weights.ContinuousWorkHoursRecommendationThreshold;

        if (longest < MINUTES_IN_THREE_HOURS)
        {
            return null;
        }

        // For example, a 200-minute run gives 200 / 60 ≈ 3.33, which is passed to the one-decimal
        // formatter.
        return new Recommendation("take-breaks", "Take breaks", "Your longest stretch without a break was " + PrintfOneDecimal(longest / 60d) + " hours.");
    }

    /// <summary>
    /// Counts entries into admin work. The first minute counts if it is admin, because last starts
    /// as null. Purposes admin, admin, non-admin, admin give 2.
    /// </summary>
    internal static int AdminRunCount(IReadOnlyList<DerivedMinute> minutes)
    {
        var runs = 0;
        Purpose? last = null;

        foreach (var minute in minutes)
        {
            if (last != Purpose.Admin && minute.Purpose == Purpose.Admin)
            {
                runs++;
            }

            last = minute.Purpose;
        }

        return runs;
    }

    internal static int LongestLockedInStreak(IReadOnlyList<DerivedMinute> minutes)
    {
        var streaks = StreakCalculator.LockedInStreaks(minutes);

        // Max throws on an empty sequence, so having no streaks gives 0 instead.
        if (streaks.Count == 0)
        {
            return 0;
        }

        return streaks.Max(streak => streak.Minutes);
    }

    /// <summary>
    /// Compares only neighbouring list entries, without checking the time gap between them. Both
    /// minutes must have a work purpose and a focused app, and the apps must differ. The pair is
    /// built in the order (previous, current).
    /// </summary>
    internal static Dictionary<AppPair, int> ContextSwitchCounts(IReadOnlyList<DerivedMinute> minutes)
    {
        var counts = new Dictionary<AppPair, int>();

        for (var index = 1; index < minutes.Count; index++)
        {
            var previous = minutes[index - 1];
            var current = minutes[index];

            if (!Weights.WorkPurposes.Contains(previous.Purpose) || !Weights.WorkPurposes.Contains(current.Purpose))
            {
                continue;
            }

            if (previous.FocusedApp is not string first || current.FocusedApp is not string second || first == second)
            {
                continue;
            }

            var pair = new AppPair(first, second);

            counts[pair] = counts.GetValueOrDefault(pair) + 1;
        }

        return counts;
    }

    internal static int LongestStretchWithoutBreak(IReadOnlyList<DerivedMinute> minutes)
    {
        var longest = 0;
        var run = 0;

        foreach (var minute in minutes)
        {
            // An away minute or a break purpose resets the run to 0. Otherwise the minute extends
            // the current run.
            run = minute.Mode.IsAway() || Weights.BreakPurposes.Contains(minute.Purpose) ? 0 : run + 1;
            longest = Math.Max(longest, run);
        }

        return longest;
    }

    /// <summary>
    /// Requires at least one day, because it reads days[0]. A later day wins only with a higher
    /// value, or an equal value on an earlier date, so ties go to the earliest day. A best value of
    /// 0 or less reports no day.
    /// </summary>
    internal static (DateTimeOffset? Day, double Value) Best(IReadOnlyList<(DateTimeOffset Day, IReadOnlyList<DerivedMinute> Minutes)> days, Func<IReadOnlyList<DerivedMinute>, double> value)
    {
        var best = (days[0].Day, value(days[0].Minutes));

        foreach (var entry in days.Skip(1))
        {
            var candidate = value(entry.Minutes);

            if (candidate > best.Item2 || candidate == best.Item2 && entry.Day < best.Day)
            {
                best = (entry.Day, candidate);
            }
        }

        return (best.Item2 > 0 ? best.Day : null, best.Item2);
    }

    /// <summary>
    /// Scans in order and returns the first interval whose ContainsStart accepts the minute, or
    /// null if none does.
    /// </summary>
    internal static int? BucketIndex(IReadOnlyList<DateInterval> intervals, DerivedMinute minute)
    {
        for (var index = 0; index < intervals.Count; index++)
        {
            if (intervals[index].ContainsStart(minute))
            {
                return index;
            }
        }

        return null;
    }

    internal static string PrintfOneDecimal(double value) => PrintfFormat.Fixed(value, 1);

    /// <summary>
    /// Formats interpolated numbers with the invariant culture, so labels do not change with the
    /// current culture.
    /// </summary>
    static string Invariant(FormattableString text) => FormattableString.Invariant(text);
}
