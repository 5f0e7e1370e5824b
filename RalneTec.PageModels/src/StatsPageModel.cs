using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using RalneTec.Algorithm;
using RalneTec.ComponentModels;
using RalneTec.Core;
namespace RalneTec.PageModels;
/// <summary>View model for the Stats tab: a range picker, back and forward steps through periods with a label for the shown period, the content sections and the daily rhythm over the period's days. Today's minutes come from the coordinator; past days are read off disk in the background and the page refreshes as they land.
/// </summary>
public sealed class StatsPageModel : INotifyPropertyChanged
{
    public const TrendRange DefaultRange = TrendRange.Week;

    private readonly DerivationCoordinator coordinator;
    private readonly Calendar calendar;
    private readonly Func<DateTimeOffset> now;
    private IReadOnlyList<DerivedMinute> todayMinutes;
    private bool isVisible;
    private readonly MainThread mainThread = new();
    private readonly Dictionary<DateTimeOffset, IReadOnlyList<DerivedMinute>> loadedDays = new();
    // Day starts whose load is in flight, so repeated recomputes don't spawn duplicate work for the same day.
    private readonly HashSet<DateTimeOffset> pendingDays = new();
    // True when content changed while the page was not visible; the next appearance recomputes.
    private bool needsUpdate = true;

    public StatsPageModel(DerivationCoordinator coordinator, Calendar? calendar = null, Func<DateTimeOffset>? now = null)
    {
        this.coordinator = coordinator;
        this.calendar = calendar ?? Calendar.Current;
        this.now = now ?? (() => DateTimeOffset.UtcNow);
        todayMinutes = coordinator.TodayMinutes;
        // Follow today's minutes; the recompute itself waits until the page is on screen.
        coordinator.PropertyChanged += (_, arguments) =>
        {
            if (arguments.PropertyName != nameof(DerivationCoordinator.TodayMinutes)) return;
            var minutes = coordinator.TodayMinutes;
            mainThread.Post(() => TodayMinutesDidChange(minutes));
        };
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>The range picker's options.</summary>
    public static IReadOnlyList<TrendRange> Ranges { get; } =
        [TrendRange.Day, TrendRange.Week, TrendRange.Month, TrendRange.Year];

    /// <summary>The titles of the page's sections, in page order.</summary>
    public static IReadOnlyList<string> SectionTitles { get; } =
        ["Time", "Focus", "Habits", "Daily rhythm", "Modes", "Purposes", "Top apps"];

    /// <summary>Skeleton tiles a section shows while the period loads, one row at the page's usual width, each reading the missing-value dash.</summary>
    public IReadOnlyList<StatTileModel> LoadingTiles { get; } =
        Enumerable.Range(0, 3).Select(index => new StatTileModel($"loading-{index}", "", StatsTiles.MissingValue, "")).ToList();

    public TrendRange Range { get; private set; } = DefaultRange;

    /// <summary>0 is the period up to now; each step back (<see cref="GoBack"/>) moves one period earlier, each step forward one later.</summary>
    public int PeriodOffset { get; private set; }

    /// <summary>The label naming the shown period.</summary>
    public string PeriodLabel { get; private set; } = "";

    /// <summary>The page content over the shown period's days that are loaded so far.</summary>
    public StatsSections Sections { get; private set; } = StatsSections.Empty;

    /// <summary>The daily rhythm over the shown period's days that are loaded so far.</summary>
    public IReadOnlyList<DailyRhythmPoint> Rhythm { get; private set; } = System.Array.Empty<DailyRhythmPoint>();

    /// <summary>True while some of the shown period's past days are still being read off disk, so the content counts only the days already read.</summary>
    public bool IsLoading { get; private set; } = true;

    public bool CanGoForward => PeriodOffset < 0;

    /// <summary>Picking a range from the picker: switches the range and resets to the period up to now.</summary>
    public void SetRange(TrendRange newRange)
    {
        if (newRange == Range) return;
        Range = newRange;
        PeriodOffset = 0;
        Update();
    }

    public void GoBack()
    {
        PeriodOffset -= 1;
        Update();
    }

    public void GoForward()
    {
        if (!CanGoForward) return;
        PeriodOffset += 1;
        Update();
    }

    /// <summary>
    /// The page came on screen: when content changed while hidden (a day finished its load, or
    /// today's minutes changed), recompute now; otherwise the current figures are already on screen.
    /// </summary>
    public void PageDidAppear()
    {
        isVisible = true;
        if (needsUpdate) Update();
    }

    /// <summary>
    /// Stats left the screen: changes that land while hidden defer to the next <see cref="PageDidAppear"/>
    /// instead of recomputing for a page nobody is looking at.
    /// </summary>
    public void PageDidDisappear()
    {
        isVisible = false;
    }

    /// <summary>The coordinator's <c>TodayMinutes</c> changed — recompute now only when the page is on
    /// screen, otherwise flag the deferred update for the next appearance.</summary>
    private void TodayMinutesDidChange(IReadOnlyList<DerivedMinute> minutes)
    {
        todayMinutes = minutes;
        if (isVisible) Update(); else needsUpdate = true;
    }

    private void Update()
    {
        needsUpdate = false;
        var now = this.now();
        var todayStart = calendar.StartOfDay(now);
        var period = TrendPeriods.Period(Range, PeriodOffset, now, calendar);
        PeriodLabel = TrendPeriods.Label(Range, PeriodOffset, period, now, calendar);

        // The period's days up to today. Today's minutes are the coordinator's; older days are
        // read off disk in the background and the content refreshes as each finishes.
        var dayStarts = TrendPeriods.DayStarts(period, calendar).Where(day => day <= todayStart).ToList();
        LoadDays(dayStarts.Where(day => day != todayStart && !loadedDays.ContainsKey(day)).ToList());
        IsLoading = dayStarts.Any(day => day != todayStart && !loadedDays.ContainsKey(day));

        // Only the days present so far; days not yet loaded are left out until they are read.
        var entries = dayStarts.Select(day => Entry(day, todayStart)).OfType<(DateTimeOffset day, IReadOnlyList<DerivedMinute> minutes)>().ToList();

        Sections = StatsTiles.Sections(
            StatsCalculator.Stats(entries, calendar), Range, calendar, null);

        Rhythm = TrendsCalculator.DailyRhythm(entries.Select(entry => entry.minutes).ToList(), calendar);

        OnPropertyChanged(nameof(Range));
        OnPropertyChanged(nameof(PeriodOffset));
        OnPropertyChanged(nameof(PeriodLabel));
        OnPropertyChanged(nameof(IsLoading));
        OnPropertyChanged(nameof(Sections));
        OnPropertyChanged(nameof(Rhythm));
    }

    /// <summary>A day's entry: today's coordinator minutes, an already-read day from the loaded cache, or none for a day still loading.</summary>
    private (DateTimeOffset day, IReadOnlyList<DerivedMinute> minutes)? Entry(DateTimeOffset day, DateTimeOffset todayStart)
    {
        if (day == todayStart) return (day, todayMinutes);
        return loadedDays.TryGetValue(day, out var minutes) ? (day, minutes) : null;
    }

    /// <summary>
    /// Reads <paramref name="dayStarts"/>' minutes off disk in the background, caching them by day
    /// and refreshing the content on the main thread once the read finishes. Days already in flight
    /// are skipped.
    /// </summary>
    private void LoadDays(IReadOnlyList<DateTimeOffset> dayStarts)
    {
        var missing = dayStarts.Where(day => !pendingDays.Contains(day)).ToList();
        if (missing.Count == 0) return;
        pendingDays.UnionWith(missing);
        var history = coordinator.History;
        var days = missing.Select(history.Day).ToList();
        // The time as of the load, not as of when the background read gets to run.
        var loadTime = now();
        Task.Run(() =>
        {
            IReadOnlyList<(DateTimeOffset day, IReadOnlyList<DerivedMinute> minutes)> loaded;
            try
            {
                var minutesByDay = history.Minutes(days, loadTime);
                loaded = days.Select((day, index) => (day.Start, minutesByDay[index])).ToList();
            }
            catch (Exception error)
            {
                // Report it and present the days as empty rather than leaving them loading forever.
                ErrorReporter.Shared.Report(error, "load stats days");
                loaded = days.Select(day => (day.Start, (IReadOnlyList<DerivedMinute>)System.Array.Empty<DerivedMinute>())).ToList();
            }
            mainThread.Post(() => FinishLoadingDays(loaded));
        });
    }

    private void FinishLoadingDays(IReadOnlyList<(DateTimeOffset day, IReadOnlyList<DerivedMinute> minutes)> days)
    {
        foreach (var (day, minutes) in days)
        {
            loadedDays[day] = minutes;
            pendingDays.Remove(day);
        }
        // A load that lands after the writer left Stats recomputes at the next appearance.
        if (isVisible) Update(); else needsUpdate = true;
    }

    private void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
