using System.Collections.Generic;

namespace RalneTec.PageModels;

public static class PagesModule
{
    /// <summary>
    /// The module's display name.
    /// </summary>
    public const string Name = "Pages";

    /// <summary>
    /// A human-readable listing of the module's public members, one string per line, with
    /// continuation lines indented four spaces. The compiler does not check these strings against
    /// the real members, so edits to the API need matching edits here.
    /// </summary>
    public static readonly IReadOnlyList<string> PublicSurface = new[]
    {
        "DerivationCoordinator(eventStore, minuteStore, derivedStore, settings, purposeOverrides,",
        "    eventPublisher: EventRecorder?, calendar = null, now = null) : INotifyPropertyChanged,",
        "    SessionMinuteSink, IDisposable",
        "DerivationCoordinator.TodayMinutes, .TodaySessions, .TodayMediaSessions, .TodayBuckets,",
        "    .Meters (PropertyChanged); .Today: DateInterval",
        "DerivationCoordinator.Record(minute) (any thread), .LoadToday() (reads off the UI thread),",
        "    .Minutes(for: DateTimeOffset), .DayDidChange()",
        "DerivationCoordinator.SettingsRederiveDelay, .DayChangeCheckInterval",
        "ActivityPageModel(recorder, eventStore, minuteStore, coordinator, settings, toasts, now = null);",
        "    .MeterDials .Rows .TotalRowCount .HasMoreEvents .Filters (PropertyChanged); .LoadMore()",
        "    .LoadMoreAction .FilterSummary .HiddenRowCount .IsKindShown(kind) .SetKindShown(kind, shows)",
        "    .ResetFilters(); ActivityPageModel.PageSize",
        "ActivityFilters { SearchText, HiddenKinds, ShortSessionThreshold } .Standard .IsStandard",
        "enum ActivityRowKind { Apps, Windows, Media, System } .Title();",
        "enum ShortSessionThreshold { Off, FiveSeconds, TenSeconds, ThirtySeconds, OneMinute } .Title()",
        "TrendsPageModel(coordinator, calendar = null, now = null); .Charts .Recommendations",
        "    .IsLoadingHistory (PropertyChanged); .State(for:) .SetRange(range, for:) .GoBack(chart)",
        "    .GoForward(chart) .PageDidAppear() .PageDidDisappear(); TrendsPageModel.HistoryDayCount",
        "    .StreakTiles .PersonalBestTiles (PropertyChanged; recomputed from the loaded history days",
        "    plus today; streaks also follow today's minutes)",
        "enum TrendChart { Mode, Purpose, Signals } .Title(); TrendChartState(Range, PeriodOffset, Period,",
        "    PeriodLabel, Content, IsLoading) .CanGoForward",
        "TrendChartContent.Bars(IReadOnlyList<ChartBucket>), TrendChartContent.Lines(IReadOnlyList<ChartLineSeries>)",
        "BestsAndStreaksTiles.PersonalBestsCaption",
        "StatsPageModel(coordinator, calendar = null, now = null); .Range .PeriodOffset .PeriodLabel",
        "    .Sections .Rhythm .IsLoading (PropertyChanged); .CanGoForward .SetRange(range) .GoBack()",
        "    .GoForward() .PageDidAppear() .PageDidDisappear(); StatsPageModel.Ranges",
        "StatsSections(Time, Focus, Habits: EquatableList<StatTileModel>, Modes, Purposes, Apps: EquatableList<ShareBar>)",
        "SettingsPageModel(settings, layout, eventStore, minuteStore, coordinator, chooseSaveLocation,",
        "    showFolder, quit, calendar = null); .EventTypes .ContextMetrics (locked entries first)",
        "    .BlocklistTerms .IdleMinutes .IsEnabled/.SetEnabled(EventType | ContextMetric)",
        "    .AddBlocklistTerm .RemoveBlocklistTerm .DownloadTodayData() .ShowDataFolder() .Quit()",
        "    .VersionLine; SettingsPageModel.BlocklistFooter .IdleThresholdFooter",
        "AccountPageModel(connection, sync, updateControl); .IsSignedIn .SyncSummary .UpdateMessage",
        "    .ErrorMessage .SignIn() .SignOut()",
        "AccountUpsellModel(connection, settings, minuteStore, calendar = null, now = null); .IsShowing",
        "    (PropertyChanged) .StartTrial() .Dismiss() .OptOut() .Recheck(); .Message .TrialActionTitle",
        "    .OptOutActionTitle",
        "AccountUpsell (pure show rule): .FirstThreshold .AfterDismissalThreshold",
        "    .ActiveDayMinimumTrackedMinutes .IsEligible .CountingStart .Threshold .Usage(of:since:calendar:)",
        "    .ShouldShow; AccountUpsellUsage .Meets(threshold)",
        "UpdateBannerModel(updater, toasts); .IsShowing .Message (PropertyChanged) .Install() .Dismiss() .Reveal();",
        "    .ActionTitle .InstallFailedMessage",
        "ReportProblemModel(reporter: ProblemReporter, connection); .Message .Email .IncludesDiagnostics",
        "    (PropertyChanged, editable) .ShowsEmailField (signed out) .Diagnostics .IsSending .IsSent",
        "    .FailureMessage .MessageLengthWarning .CanSend .PageDidAppear() .Send() .StartOver();",
        "    ReportProblemModel.Introduction .Confirmation",
        "ReportProblemModel.CanSendMessage(message, email) (trimmed message non-empty and within",
        "    ProblemReporter.MaximumMessageLength scalars; email, when given, must be valid)",
        "ReportProblemPage(model, dismiss); .WindowIdentifier .WindowTitle (SettingsPage opens it)",
    };
}
