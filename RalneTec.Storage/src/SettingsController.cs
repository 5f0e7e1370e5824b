namespace RalneTec.Storage;
using RalneTec.Core;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;

/// The `AppSettings` the panel toggles, kept in memory and saved to the `SettingsStore` after a
/// burst of changes settles (`SaveDebounceInterval`). `Flush` saves a pending change immediately.
public sealed class SettingsController : INotifyPropertyChanged
{
	/// <summary>
	/// Measured in seconds.
	/// </summary>
	public const double SaveDebounceInterval = 0.3;

	private readonly SettingsStore store;
	private readonly SynchronizationContext mainContext;
	private AppSettings settings;
	private System.Threading.Timer pendingSave;
	private readonly Lock gate = new();

	public SettingsController(SettingsStore store)
	{
		this.store = store;
		mainContext = System.Threading.SynchronizationContext.Current;
		settings = store.Load();
	}

	public event PropertyChangedEventHandler PropertyChanged;

	public AppSettings Settings
	{
		get => settings;
		set
		{
			// Equal values neither notify nor schedule a save.
			if (settings.Equals(value)) return;
			settings = value;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Settings)));
			ScheduleSave();
		}
	}

	public Func<AppSettings> SettingsProvider
	{
		get
		{
			var reference = new WeakReference<SettingsController>(this);
			// Holds the controller weakly so the provider doesn't keep it alive. Once the
			// controller is gone, it returns the defaults.
			return () => reference.TryGetTarget(out var controller) ? controller.Settings : new AppSettings();
		}
	}

	// MARK: - Saving

	/// Saves a pending change immediately, to keep it through quitting the app.
	public void Flush()
	{
		using (gate.EnterScope())
		{
			// Nothing is pending, so there is nothing to write.
			if (pendingSave == null) return;
			pendingSave.Dispose();
			pendingSave = null;
		}

		// Runs outside the lock so a slow save doesn't block scheduling.
		store.Save(Settings);
	}

	// MARK: - The panel toggles

	/// Adds `term`, trimmed and without repeating one already on the list (comparing ignoring case).
	public void AddBlocklistTerm(string term)
	{
		var cleaned = term.Trim();
		if (cleaned.Length == 0 || ContainsBlocklistTerm(cleaned)) return;

		Settings = Settings with { BlocklistTerms = EquatableList.ToEquatableList(Settings.BlocklistTerms.Append(cleaned)) };
	}

	public void RemoveBlocklistTerm(string term)
	{
		var trimmed = term.Trim();
		// Removes every entry that matches, ignoring case, mirroring the duplicate check in
		// `AddBlocklistTerm`.
		Settings = Settings with { BlocklistTerms = EquatableList.ToEquatableList(Settings.BlocklistTerms.Where(existing => !string.Equals(existing, trimmed, StringComparison.OrdinalIgnoreCase))) };
	}

	/// Turns whether the event type is recorded. A no-op for event types that can't be disabled.
	public void SetEventTypeEnabled(EventType eventType, bool enabled)
	{
		if (!eventType.CanBeDisabled()) return;

		var disabled = Settings.DisabledEventTypes.ToHashSet();
		if (enabled) disabled.Remove(eventType);
		else disabled.Add(eventType);

		Settings = Settings with { DisabledEventTypes = EquatableSet.ToEquatableSet(disabled) };
	}

	/// Turns whether the context metric is measured. A no-op for metrics that can't be disabled.
	public void SetContextMetricEnabled(ContextMetric metric, bool enabled)
	{
		if (!metric.CanBeDisabled()) return;

		var disabled = Settings.DisabledContextMetrics.ToHashSet();
		if (enabled) disabled.Remove(metric);
		else disabled.Add(metric);

		Settings = Settings with { DisabledContextMetrics = EquatableSet.ToEquatableSet(disabled) };
	}

	/// Sets the idle threshold in whole minutes, clamped to `AppSettings.IdleMinutesRange`.
	public void SetIdleMinutes(int minutes)
	{
		var range = AppSettings.IdleMinutesRange;
		Settings = Settings with { IdleMinutes = Math.Clamp(minutes, range.LowerBound, range.UpperBound) };
	}

	/// Marks the Accessibility explainer as shown.
	public void MarkAccessibilityExplainerSeen() => Settings = Settings with { HasSeenAccessibilityExplainer = true };

	/// Records when the account upsell card was dismissed.
	public void DismissAccountUpsell(DateTimeOffset at) => Settings = Settings with { AccountUpsellDismissedAt = at };

	/// Takes the user off the account upsell track for good.
	public void OptOutOfAccountUpsell() => Settings = Settings with { HasOptedOutOfAccountUpsell = true };

	private bool ContainsBlocklistTerm(string term) => Settings.BlocklistTerms.Any(existing => string.Equals(existing, term, StringComparison.OrdinalIgnoreCase));

	private void ScheduleSave()
	{
		System.Threading.Timer timer;
		using (gate.EnterScope())
		{
			// Each change replaces the previous timer, so only the last change in a burst saves.
			pendingSave?.Dispose();
			// The callback captures `timer`, so the tick can tell whether it is still the current
			// timer.
			timer = null;
			timer = new System.Threading.Timer(_ => RunOnMain(() => SaveIfPending(timer)));
			pendingSave = timer;
			timer.Change(TimeSpan.FromSeconds(SaveDebounceInterval), System.Threading.Timeout.InfiniteTimeSpan);
		}
	}

	private void SaveIfPending(System.Threading.Timer timer)
	{
		using (gate.EnterScope())
		{
			// Also returns when a later change has replaced this timer.
			if (pendingSave != timer) return; // `Flush` beat the tick here.

			pendingSave.Dispose();
			pendingSave = null;
		}

		store.Save(Settings);
	}

	private void RunOnMain(Action action)
	{
		if (mainContext == null)
		{
			action(); // no main context was captured; run inline
			return;
		}

		// Saves run on the context captured at construction, the same one that set `Settings`.
		mainContext.Post(_ => action(), null);
	}
}
