/*
 * Keeps the trend charts, the recommendations and the streak and personal-best tiles in step with
 * today's derived minutes and a cache of past days. The constructor gives every chart empty
 * content and relays coordinator minute changes through mainThread. While the page is hidden, work
 * is only flagged in needsRecompute, and PageDidAppear catches up. A new day, or no history yet,
 * starts a background load of the last thirty days, and its completion triggers a full Recompute.
 * Chart navigation rebuilds buckets from loadedDays, marks charts loading while missing days are
 * fetched in the background, and rebuilds again when they arrive.
 */
using RalneTec.Algorithm;
using RalneTec.ComponentModels;
using RalneTec.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace RalneTec.PageModels;

/// The charts a trends page offers.
public enum TrendChart { Mode, Purpose, Signals }

/// <summary>Trends tab: recommendations, streak and personal-best tiles, and per-chart period buckets.</summary>
public sealed class TrendsPageModel : INotifyPropertyChanged
{
    /// <summary>
    /// Past days loaded for recommendations, streaks and bests, not counting today, so LoadHistory
    /// asks for day offsets -30 through -1.
    /// </summary>
    public const int HistoryDayCount = 30;
    public const TrendRange DefaultRange = TrendRange.Week;

    private readonly DerivationCoordinator coordinator;
    private readonly Calendar calendar;
    private readonly Func<DateTimeOffset> now;
    private readonly Dictionary<TrendChart, TrendChartState> charts;
    private readonly MainThread mainThread = new();
    /// <summary>
    /// Start of the day the loaded history runs up to. It stays null until the first load finishes,
    /// so the first visible refresh always starts a load.
    /// </summary>
    private DateTimeOffset? historyTodayStart;
    private IReadOnlyList<(DateTimeOffset Day, IReadOnlyList<DerivedMinute> Minutes)> historyDays = [];
    private IReadOnlyList<DerivedMinute> todayMinutes;
    /// <summary>
    /// Cache of minutes per day start, filled by history loads and on-demand loads and never
    /// cleared here. Any key, even one holding an empty list, stops UpdateBuckets from requesting
    /// that day again.
    /// </summary>
    private readonly Dictionary<DateTimeOffset, IReadOnlyList<DerivedMinute>> loadedDays = [];
    /// <summary>
    /// Days with a background load in flight, so repeated UpdateBuckets calls don't ask for the
    /// same day twice.
    /// </summary>
    private readonly HashSet<DateTimeOffset> pendingDays = [];
    /// <summary>
    /// Starts true so the first appearance computes everything.
    /// </summary>
    private bool needsRecompute = true;
    private bool isVisible;

    public IReadOnlyList<Recommendation> Recommendations { get; private set; } = [];
    public IReadOnlyList<StatTileModel> StreakTiles { get; private set; } = [];
    public IReadOnlyList<StatTileModel> PersonalBestTiles { get; private set; } = [];
    public event PropertyChangedEventHandler PropertyChanged;
    public IReadOnlyDictionary<TrendChart, TrendChartState> Charts => charts;
    public bool IsLoadingHistory { get; private set; }

    public TrendsPageModel(
        DerivationCoordinator coordinator,
        Calendar calendar = null,
        Func<DateTimeOffset> now = null)
    {
        this.coordinator = coordinator;
        this.calendar = calendar ?? Calendar.Current;
        this.now = now ?? (() => DateTimeOffset.UtcNow);
        var current = this.now();
        // Each chart starts at the default range and offset 0, with content built from no minutes.
        charts = Enum.GetValues<TrendChart>().ToDictionary(
            chart => chart,
            chart => InitialState(chart, DefaultRange, current, this.calendar));
        todayMinutes = coordinator.TodayMinutes;
        coordinator.PropertyChanged += (_, arguments) =>
        {
            // Only TodayMinutes changes matter here. The list is captured when the event fires and
            // then handled through mainThread.Post.
            if (arguments.PropertyName != nameof(DerivationCoordinator.TodayMinutes)) return;
            var minutes = coordinator.TodayMinutes;
            mainThread.Post(() => TodayMinutesDidChange(minutes));
        };
    }

    /// <summary>
    /// An unknown chart gets a fresh initial state for the current time, and that state is not
    /// stored.
    /// </summary>
    public TrendChartState State(TrendChart @for) =>
        charts.TryGetValue(@for, out var state) ? state : InitialState(@for, DefaultRange, now(), calendar);

    public void SetRange(TrendRange range, TrendChart @for)
    {
        // Picking the range a chart already has does nothing. A new range resets the offset to 0.
        if (!charts.TryGetValue(@for, out var state) || state.Range == range) return;
        charts[@for] = state with { Range = range, PeriodOffset = 0 };
        UpdateBuckets();
    }

    public void GoBack(TrendChart chart)
    {
        if (!charts.TryGetValue(chart, out var state)) return;
        // There is no lower bound, and each call moves the chart one period further back.
        charts[chart] = state with { PeriodOffset = state.PeriodOffset - 1 };
        UpdateBuckets();
    }

    public void GoForward(TrendChart chart)
    {
        // The offset never rises above zero, so forward moves stop at offset 0.
        if (!charts.TryGetValue(chart, out var state) || state.PeriodOffset >= 0) return;
        charts[chart] = state with { PeriodOffset = state.PeriodOffset + 1 };
        UpdateBuckets();
    }

    public void PageDidAppear()
    {
        isVisible = true;
        RefreshIfNeeded();
    }

    /// <summary>
    /// Hiding only clears the flag, so later minute changes set needsRecompute instead of
    /// redrawing.
    /// </summary>
    public void PageDidDisappear() => isVisible = false;

    private static TrendChartState InitialState(
        TrendChart chart, TrendRange range, DateTimeOffset now, Calendar calendar)
    {
        // Offset 0 with empty minutes; IsLoading starts false.
        var period = TrendPeriods.Period(range, 0, now, calendar);
        return new TrendChartState(
            range,
            0,
            period,
            TrendPeriods.Label(range, 0, period, now, calendar),
            TrendChartBuckets.Content(chart, [], range, period, now, calendar),
            false);
    }

    private void TodayMinutesDidChange(IReadOnlyList<DerivedMinute> minutes)
    {
        todayMinutes = minutes;
        // When hidden, the minutes are kept and the rest waits for PageDidAppear.
        if (!isVisible)
        {
            needsRecompute = true;
            return;
        }
        // If history covers the current day, only the tiles and buckets refresh, and
        // Recommendations wait for the next Recompute. After a day rollover, or before any
        // history, a new load is started instead.
        if (historyTodayStart is { } loadedStart &&
            loadedStart == calendar.StartOfDay(now()))
        {
            UpdateBestsAndStreaks(RecentDays);
            UpdateBuckets();
        }
        else
        {
            needsRecompute = true;
            RefreshIfNeeded();
        }
    }

    private void RefreshIfNeeded()
    {
        var todayStart = calendar.StartOfDay(now());
        // Once a load finishes, FinishLoadingHistory calls back here. Because needsRecompute is
        // set and the day matches, Recompute then runs.
        if (historyTodayStart != todayStart) LoadHistory(todayStart);
        else if (needsRecompute) Recompute();
    }

    private void LoadHistory(DateTimeOffset todayStart)
    {
        // Only one history load runs at a time, and a call during a load is dropped.
        // FinishLoadingHistory calls RefreshIfNeeded again, so a newer day still gets loaded.
        if (IsLoadingHistory) return;
        SetLoadingHistory(true);
        var history = coordinator.History;
        // Range(1, 30).Reverse() yields 30 down to 1, so the days run from thirty days ago through
        // yesterday, oldest first. Null dates are dropped by OfType.
        var days = Enumerable.Range(1, HistoryDayCount).Reverse()
            .Select(offset => calendar.Date(Calendar.Component.Day, -offset, todayStart))
            .OfType<DateTimeOffset>().Select(history.Day).ToList();
        // The time is fixed on the calling thread, so the background derivation uses one
        // consistent moment.
        var loadTime = now();
        Task.Run(() =>
        {
            try
            {
                var loaded = Load(history, days, loadTime);
                mainThread.Post(() => FinishLoadingHistory(loaded, todayStart));
            }
            catch (Exception exception)
            {
                ErrorReporter.Shared.Report(exception, "load trends history");
                // On failure only the loading flag is cleared. historyTodayStart stays as it was,
                // so the next RefreshIfNeeded tries again.
                mainThread.Post(() => SetLoadingHistory(false));
            }
        });
    }

    private static IReadOnlyList<(DateTimeOffset, IReadOnlyList<DerivedMinute>)> Load(
        DayDerivation history, IReadOnlyList<DateInterval> days, DateTimeOffset loadTime)
    {
        var minutesByDay = history.Minutes(days, loadTime);
        // The index pairing assumes Minutes returns one list per interval, in the same order as
        // days.
        return days.Select((day, index) => (day.Start, minutesByDay[index])).ToList();
    }

    private void FinishLoadingHistory(
        IReadOnlyList<(DateTimeOffset Day, IReadOnlyList<DerivedMinute> Minutes)> days,
        DateTimeOffset todayStart)
    {
        historyDays = days;
        historyTodayStart = todayStart;
        // History days also seed the chart cache, so recent periods need no extra loads.
        foreach (var (day, minutes) in days) loadedDays[day] = minutes;
        needsRecompute = true;
        SetLoadingHistory(false);
        if (isVisible) RefreshIfNeeded();
    }

    private void LoadDays(IReadOnlyList<DateTimeOffset> dayStarts)
    {
        // Days already in flight are skipped. If none are left, no task starts.
        var days = dayStarts.Where(day => !pendingDays.Contains(day)).ToList();
        if (days.Count == 0) return;
        pendingDays.UnionWith(days);
        var history = coordinator.History;
        var intervals = days.Select(history.Day).ToList();
        var loadTime = now();
        Task.Run(() =>
        {
            IReadOnlyList<(DateTimeOffset, IReadOnlyList<DerivedMinute>)> loaded;
            try { loaded = Load(history, intervals, loadTime); }
            catch (Exception exception)
            {
                ErrorReporter.Shared.Report(exception, "load trend days");
                // On failure each day gets an empty list. It then counts as loaded, so its chart
                // stops showing loading and the day is not retried.
                loaded = intervals.Select(day => (day.Start, (IReadOnlyList<DerivedMinute>)Array.Empty<DerivedMinute>())).ToList();
            }
            mainThread.Post(() => FinishLoadingDays(loaded));
        });
    }

    private void FinishLoadingDays(
        IReadOnlyList<(DateTimeOffset Day, IReadOnlyList<DerivedMinute> Minutes)> days)
    {
        foreach (var (day, minutes) in days)
        {
            loadedDays[day] = minutes;
            pendingDays.Remove(day);
        }
        // The rebuild requests any days that are still missing, such as ones added by navigation
        // during the load.
        UpdateBuckets();
    }

    private IReadOnlyList<(DateTimeOffset Day, IReadOnlyList<DerivedMinute> Minutes)> RecentDays =>
        historyDays.Append((historyTodayStart ?? calendar.StartOfDay(now()), todayMinutes)).ToList();

    private void Recompute()
    {
        // The flag is cleared first, so a change that arrives later sets it again.
        needsRecompute = false;
        var days = RecentDays;
        Recommendations = TrendsCalculator.Recommendations(days, calendar);
        OnPropertyChanged(nameof(Recommendations));
        UpdateBestsAndStreaks(days);
        UpdateBuckets();
    }

    private void UpdateBestsAndStreaks(IReadOnlyList<(DateTimeOffset Day, IReadOnlyList<DerivedMinute> Minutes)> days)
    {
        var currentTime = now();
        // The active-day streak uses every recent day. The current streak and the locked-in
        // streaks use only today's minutes, and the locked-in streak with the most Minutes is the
        // one shown.
        StreakTiles = BestsAndStreaksTiles.StreakTiles(
            StreakCalculator.CurrentActiveDayStreak(days, currentTime, calendar),
            StreakCalculator.CurrentStreak(todayMinutes),
            StreakCalculator.LockedInStreaks(todayMinutes).MaxBy(streak => streak.Minutes),
            calendar);
        PersonalBestTiles = BestsAndStreaksTiles.PersonalBestTiles(
            TrendsCalculator.PersonalBests(days, calendar), currentTime, calendar);
        OnPropertyChanged(nameof(StreakTiles));
        OnPropertyChanged(nameof(PersonalBestTiles));
    }

    private void UpdateBuckets()
    {
        var current = now();
        var todayStart = calendar.StartOfDay(current);
        var missingDays = new HashSet<DateTimeOffset>();
        foreach (var chart in Enum.GetValues<TrendChart>())
        {
            if (!charts.TryGetValue(chart, out var state)) continue;
            var period = TrendPeriods.Period(state.Range, state.PeriodOffset, current, calendar);
            var dayStarts = TrendPeriods.DayStarts(period, calendar);
            // Today is never missing because its minutes come from todayMinutes.
            var missing = dayStarts.Where(day => day != todayStart && !loadedDays.ContainsKey(day)).ToList();
            missingDays.UnionWith(missing);
            // Unloaded days contribute nothing yet. For example, seven day starts with two still
            // unloaded yield minutes from five days.
            var periodMinutes = dayStarts
                .SelectMany(day => day == todayStart
                    ? todayMinutes
                    : loadedDays.GetValueOrDefault(day, []))
                .ToList();
            charts[chart] = state with
            {
                Period = period,
                PeriodLabel = TrendPeriods.Label(state.Range, state.PeriodOffset, period, current, calendar),
                IsLoading = missing.Count > 0,
                Content = TrendChartBuckets.Content(chart, periodMinutes, state.Range, period, current, calendar)
            };
        }
        OnPropertyChanged(nameof(Charts));
        // One request covers every chart's missing days, oldest first. LoadDays drops any day that
        // is already pending.
        LoadDays(missingDays.OrderBy(day => day).ToList());
    }

    private void SetLoadingHistory(bool isLoading)
    {
        IsLoadingHistory = isLoading;
        OnPropertyChanged(nameof(IsLoadingHistory));
    }

    private void OnPropertyChanged(string propertyName) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
