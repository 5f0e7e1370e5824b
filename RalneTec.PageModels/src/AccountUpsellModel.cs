/*
 * Decides whether to show the account upsell, rechecking hourly, on sign-in transitions and when
 * the dismissal or opt-out settings change. Recheck hides the upsell when the account is
 * ineligible; otherwise it counts logged session minutes on a background task and posts the result
 * back to the main thread. FinishCounting then applies AccountUpsell.ShouldShow, or starts over if
 * the counting window has moved. The isCounting flag keeps one count in flight at a time, and
 * Dispose detaches the handlers and stops the timer.
 */
using System.ComponentModel;
using RalneTec.Core;
using RalneTec.OAuth;
using RalneTec.Storage;

namespace RalneTec.PageModels;

public sealed class AccountUpsellModel : INotifyPropertyChanged, IDisposable
{
    public const string Message = "Auto-categorize by project and get paid for your work with a RalneTec account";
    public const string TrialActionTitle = "Try free for 14 days";
    public const string OptOutActionTitle = "Don't show again";
    /// <summary>
    /// In seconds, so the timer rechecks once an hour.
    /// </summary>
    public const double RecheckInterval = 3600;

    public event PropertyChangedEventHandler? PropertyChanged;

    public bool IsShowing { get; private set; }

    private readonly RalneTecConnection connection;
    private readonly SettingsController settings;
    private readonly SessionMinuteStore minuteStore;
    private readonly Calendar calendar;
    private readonly Func<DateTimeOffset> now;
    private readonly System.Threading.Timer recheckTimer;
    private bool lastIsSignedIn;
    /// <summary>
    /// Snapshot compared in SettingsDidChange so that changes to unrelated settings do not trigger
    /// a recheck.
    /// </summary>
    private (DateTimeOffset? dismissedAt, bool hasOptedOut) lastUpsellSettings;
    /// <summary>
    /// True while a background count is running; cleared on the main thread by FinishCounting or
    /// the failure handler.
    /// </summary>
    private bool isCounting;
    private readonly MainThread mainThread = new();

    public AccountUpsellModel(RalneTecConnection connection, SettingsController settings, SessionMinuteStore minuteStore, Calendar? calendar = null, Func<DateTimeOffset>? now = null)
    {
        this.connection = connection;
        this.settings = settings;
        this.minuteStore = minuteStore;
        this.calendar = calendar ?? Calendar.Current;
        this.now = now ?? (() => DateTimeOffset.UtcNow);
        lastIsSignedIn = connection.IsSignedIn;
        lastUpsellSettings = UpsellSettings(settings.Settings);
        connection.PropertyChanged += ConnectionWasChanged;
        settings.PropertyChanged += SettingsWereChanged;

        recheckTimer = mainThread.RepeatingTimer(TimeSpan.FromSeconds(RecheckInterval), Recheck);
        // The first check is posted rather than run inline, so it runs on the main thread after
        // construction finishes.
        mainThread.Post(Recheck);
    }

    public void StartTrial() => connection.SignIn();

    public void Dismiss()
    {
        // Hidden first so the view updates before the dismissal is persisted.
        SetShowing(false);
        settings.DismissAccountUpsell(now());
    }

    public void OptOut()
    {
        SetShowing(false);
        settings.OptOutOfAccountUpsell();
    }

    public void Recheck()
    {
        var current = settings.Settings;
        // Ineligibility hides the upsell at once, even while a count is still running.
        if (!AccountUpsell.IsEligible(connection.IsSignedIn, current))
        {
            SetShowing(false);
            return;
        }
        // Once showing, the upsell stays until it becomes ineligible; a running count will report
        // on its own.
        if (IsShowing || isCounting) return;

        isCounting = true;
        var since = AccountUpsell.CountingStart(current);
        // The end is clamped to the start, so a start in the future yields an empty interval from
        // since to since rather than a reversed one.
        var interval = new DateInterval(since, since > now() ? since : now());
        var minuteStore = this.minuteStore;
        var calendar = this.calendar;
        _ = Task.Run(() =>
        {
            try
            {
                var usage = AccountUpsell.Usage(minuteStore.Minutes(interval), since, calendar);
                mainThread.Post(() => FinishCounting(usage, since));
            }
            catch (Exception ex)
            {
                ErrorReporter.Shared.Report(ex, "count account upsell usage");
                // Clearing the flag lets the next timer tick or settings change retry; IsShowing
                // is left as it was.
                mainThread.Post(() => isCounting = false);
            }
        });
    }

    public void Dispose()
    {
        connection.PropertyChanged -= ConnectionWasChanged;
        settings.PropertyChanged -= SettingsWereChanged;
        recheckTimer.Dispose();
    }

    private void ConnectionWasChanged(object? sender, PropertyChangedEventArgs arguments) => mainThread.Post(ConnectionDidChange);

    private void SettingsWereChanged(object? sender, PropertyChangedEventArgs arguments) => mainThread.Post(SettingsDidChange);

    private void ConnectionDidChange()
    {
        // Other connection property changes are ignored; only a sign-in transition warrants a
        // recheck.
        if (connection.IsSignedIn == lastIsSignedIn) return;
        lastIsSignedIn = connection.IsSignedIn;
        Recheck();
    }

    private void SettingsDidChange()
    {
        var upsell = UpsellSettings(settings.Settings);
        if (upsell == lastUpsellSettings) return;
        lastUpsellSettings = upsell;
        Recheck();
    }

    private void FinishCounting(AccountUpsellUsage usage, DateTimeOffset since)
    {
        isCounting = false;
        // The counting window may have moved while the count ran, so don't apply a stale count.
        if (AccountUpsell.CountingStart(settings.Settings) != since)
        {
            Recheck();
            return;
        }
        SetShowing(AccountUpsell.ShouldShow(connection.IsSignedIn, settings.Settings, usage));
    }

    private void SetShowing(bool isShowing)
    {
        // Skips notifying when the value is unchanged, so repeated rechecks raise no redundant
        // events.
        if (IsShowing == isShowing) return;
        IsShowing = isShowing;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsShowing)));
    }

    private static (DateTimeOffset? dismissedAt, bool hasOptedOut) UpsellSettings(AppSettings settings) =>
        (settings.AccountUpsellDismissedAt, settings.HasOptedOutOfAccountUpsell);
}
