using RalneTec.Core;
using RalneTec.ComponentModels;
using RalneTec.Algorithm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace RalneTec.PageModels;

/// <summary>
/// Stream row content, detail text, session totals, and sums over <see cref="SessionMinute"/>
/// (no WinUI).
/// </summary>
internal sealed record StreamRowContent( string Title, TableRowType RowType, string? Subtitle = null );

internal sealed record ContextItem( ContextMetric Metric, string Value );

internal sealed record SessionSummary(
  string Duration,
  IReadOnlyList<MinuteActivity> Activity,
  string? Totals,
  IReadOnlyList<ContextItem> Items );

internal static class StreamRowText
{
  public const string UnknownApp = "Unknown app";
  public const string BlockedTitle = "Blocked";
  public const string NoInputTotals = "No input";
  public const string LoginWindowProcessName = "loginwindow";
  public const string LoginWindowTitle = "Login window";
  public const int TitleCharacterLimit = 60;
  /// <summary>
  /// Below this duration an expanded report would show no per-minute breakdown, so the summary
  /// carries only the duration.
  /// </summary>
  public const double DetailedSessionMinimumDuration = 5;
  /// <summary>
  /// Activity and idle bars are reduced to whole minutes for display. Clock or session skew can
  /// produce a bucket that is not fully observed; hide it rather than reporting idle time that
  /// was not actually measured.
  /// </summary>
  public const int GraphedMinuteMinimumObservedSeconds = 30;

  /// <summary>One stream row describing a focus session.</summary>
  public static StreamRowContent Content( FocusSession @for, bool hidesTitle = false )
  {
    FocusSession focusSession = @for;
    if( focusSession.IsBlocked )
      return new StreamRowContent( BlockedTitle, TableRowType.System );
    FocusFields fields = focusSession.Fields;
    // Hiding the title still keeps the URL host in the subtitle.
    string? title = hidesTitle || fields.Title is null ? null : Clipped( fields.Title );
    // Missing parts drop out before joining, so the separator only appears when both title and
    // host exist; with neither, the subtitle is null.
    string? subtitle = Text.NonEmpty( string.Join( " · ", new[] { title, fields.UrlHost }.OfType<string>() ) );
    // macOS attributes the lock screen to its own window ("loginwindow"); render that focus as
    // the state it represents rather than as an app.
    if( fields.App == LoginWindowProcessName )
      return new StreamRowContent( LoginWindowTitle, TableRowType.System, subtitle );
    // A missing app name falls back to "Unknown app", and the row style comes from the start
    // reason.
    return new StreamRowContent( fields.App ?? UnknownApp, RowType( focusSession.StartReason ), subtitle );
  }

  /// <summary>One stream row describing a closed media span — foreground video or audio activity.</summary>
  public static StreamRowContent Content( MediaSession @for ) =>
    @for.Stream switch {
      MediaStream.AudioOutput => new StreamRowContent( $"{@for.App} playing audio", TableRowType.App ),
      MediaStream.AudioInput => new StreamRowContent( $"{@for.App} using microphone", TableRowType.App ),
      _ => new StreamRowContent( $"{@for.App} playing video", TableRowType.App ),
    };

  /// <summary>One stream row describing a system event, or <see langword="null"/> when there is not one to show.</summary>
  public static StreamRowContent? Content( Event @for ) =>
    @for.Kind switch {
      EventKind.ScreenLocked => new StreamRowContent( "Screen locked", TableRowType.System ),
      EventKind.ScreenUnlocked => new StreamRowContent( "Screen unlocked", TableRowType.System ),
      EventKind.Slept => new StreamRowContent( "Sleep", TableRowType.System ),
      EventKind.Woke => new StreamRowContent( "Wake", TableRowType.System ),
      EventKind.DisplaySlept => new StreamRowContent( "Display off", TableRowType.System ),
      EventKind.DisplayWoke => new StreamRowContent( "Display on", TableRowType.System ),
      EventKind.ScreensaverStarted => new StreamRowContent( "Screensaver on", TableRowType.System ),
      EventKind.ScreensaverStopped => new StreamRowContent( "Screensaver off", TableRowType.System ),
      EventKind.Started => new StreamRowContent( "Started logging", TableRowType.System ),
      EventKind.Stopped => new StreamRowContent( "Stopped logging", TableRowType.System ),
      _ => null,
    };

  /// <summary>
  /// The expanded report of one closed session. A session too short to have per-minute activity
  /// gets only its duration. Blocked sessions get no totals line.
  /// </summary>
  public static SessionSummary Summary( FocusSession @for, IReadOnlyList<SessionMinute> buckets, DateTimeOffset now )
  {
    FocusSession focusSession = @for;
    double duration = focusSession.Duration( now );
    // Sessions under 5 seconds get their duration but empty activity, no totals and no items.
    if( duration < DetailedSessionMinimumDuration )
      return new SessionSummary( DurationText( duration ), Array.Empty<MinuteActivity>(), null, Array.Empty<ContextItem>() );
    // Ordering by minute start is done before summing, so the fold sees buckets in time order.
    List<SessionMinute> ordered = buckets.OrderBy( bucket => bucket.MinuteStart ).ToList();
    // The same addition the daily-totals Context builder uses, so the two reports always match.
    SessionMinute? total = Sum( ordered );
    // A bucket with exactly 30 observed seconds is hidden too; only more than 30 is graphed.
    List<MinuteActivity> activity = ordered.Where( bucket => bucket.ObservedSeconds > GraphedMinuteMinimumObservedSeconds )
      .Select( bucket => new MinuteActivity( bucket.MinuteStart, bucket.InputShare ) )
      .ToList();
    // A blocked session still gets its duration, activity bars and context items; only the totals
    // line is dropped. No buckets means no totals line either.
    string? totals = focusSession.IsBlocked || total is null ? null : TotalsLine( total, InputActivity.ActiveMinuteCount( ordered ) );
    IReadOnlyList<ContextItem> contexts = total is null ? Array.Empty<ContextItem>() : ContextItems( total );
    return new SessionSummary( DurationText( duration ), activity, totals, contexts );
  }

  /// <summary>
  /// Row-rendering Context items for a day/span total, summed over its <see cref="SessionMinute"/>
  /// buckets; empty when there are no buckets.
  /// </summary>
  public static IReadOnlyList<ContextItem> TotalItems( IReadOnlyList<SessionMinute> @for ) =>
    Sum( @for ) is SessionMinute total ? ContextItems( total ) : Array.Empty<ContextItem>();

  /// <summary>
  /// A duration as plain text: <c>1h 23m</c>, <c>4m 5s</c>, trailing zero units dropped
  /// (<c>4m</c>, <c>23s</c>). Under a minute it is always whole seconds.
  /// </summary>
  public static string DurationText( double interval )
  {
    // Fractions are floored and negative intervals clamp to zero, so 59.9 gives "59s" and -3 gives
    // "0s". With hours shown, seconds are dropped: 3725 gives "1h 2m".
    int total = Math.Max( 0, (int)Math.Floor( interval ) );
    int hours = total / 3600;
    int minutes = total % 3600 / 60;
    int seconds = total % 60;
    if( hours > 0 )
      return minutes > 0 ? $"{hours}h {minutes}m" : $"{hours}h";
    if( minutes > 0 )
      return seconds > 0 ? $"{minutes}m {seconds}s" : $"{minutes}m";
    return $"{seconds}s";
  }

  /// <summary>
  /// Apps whose sessions all carry one and the same title, so that title adds nothing to their rows.
  /// </summary>
  public static IReadOnlySet<string> AppsWithSingleTitle( IEnumerable<FocusSession> @in ) =>
    @in
      .Where( session => session.Fields.App is not null && session.Fields.Title is not null )
      .GroupBy( session => session.Fields.App!, session => session.Fields.Title! )
      .Where( entry => entry.Distinct().Take( 2 ).Count() == 1 )
      .Select( entry => entry.Key )
      .ToHashSet();

  /// <summary>Titles longer than 60 characters are tailed with an ellipsis char.</summary>
  public static string Clipped( string title )
  {
    StringInfo titleInfo = new StringInfo( title );
    // Exactly 60 text elements is returned unchanged; only 61 or more get clipped.
    if( titleInfo.LengthInTextElements <= TitleCharacterLimit ) return title;
    // Counting text elements rather than chars keeps emoji and combined characters whole.
    return TrimmingWhitespaces( titleInfo.SubstringByTextElements( 0, TitleCharacterLimit ) ) + "…";
  }
  /// <summary>
  /// Trims tabs and space separators from both ends of the text.
  /// </summary>
  private static string TrimmingWhitespaces( string text )
  {
     // Tab is named on its own because it falls in the Control category, not SpaceSeparator; other
     // control characters, such as newlines, are left in place.
     bool IsWhitespace( char character ) =>
      character == '\t' || CharUnicodeInfo.GetUnicodeCategory( character ) is UnicodeCategory.SpaceSeparator;

     int begin = 0;
     int end = text.Length;
     while( begin < end && IsWhitespace( text[begin] ) )
      begin++;
     while( end > begin && IsWhitespace( text[end - 1] ) )
      end--;
     return text[begin..end];
  }

  /// <summary>
  /// Row type by <see cref="SessionStartReason"/>, matching <see cref="ActivityFilters.Kind"/>:
  /// sessions started by a window switch or a return to the computer show Window, all others App.
  /// </summary>
  private static TableRowType RowType( SessionStartReason reason ) =>
    reason switch {
      SessionStartReason.WindowSwitch or SessionStartReason.Resumed => TableRowType.Window,
      _ => TableRowType.App,
    };

  /// <summary>Fold <see cref="SessionMinute.Adding(SessionMinute)"/> over an (already ordered) list; <see langword="null"/> when empty.</summary>
  private static SessionMinute? Sum( IReadOnlyList<SessionMinute> of ) =>
    of.Count == 0 ? null : of.Skip( 1 ).Aggregate( of[0], ( total, bucket ) => total.Adding( bucket ) );

  /// <summary>
  /// The totals line under a report's header, e.g. <c>"16 keys · 3 clicks · 847 chars · 12 minutes active"</c>:
  /// counts with real plurals, zero amounts omitted; "No input" when nothing is left.
  /// </summary>
  private static string? TotalsLine( SessionMinute total, int activeMinutes ) {
    string?[] parts = [
      Counted( total.KeyPresses, "key", "keys" ),
      Counted( total.Clicks, "click", "clicks" ),
      Counted( total.ScrollTicks, "scroll", "scrolls" ),
      Counted( total.CharactersAdded, "char", "chars" ),
      Counted( activeMinutes, "minute", "minutes" ) is { } active ? active + " active" : null,
    ];
        List<string> present = parts.OfType<string>().ToList();
    // Every count omitted at zero leaves the list empty, and "No input" stands in so the line is
    // never blank.
    return present.Count == 0 ? NoInputTotals : string.Join( " · ", present );
  }

  /// <summary>
  /// Presented Context Items rows in stable order. Metrics equal to zero — or with no defined
  /// row value (for example a focus with no dominant role) — are absent, not printed as <c>0</c>.
  /// </summary>
  private static IReadOnlyList<ContextItem> ContextItems( SessionMinute total ) =>
    Enum.GetValues<ContextMetric>()
      .Select( metric => { string? value = Value( metric, total ); return value is null ? null : new ContextItem( metric, value ); } )
      .OfType<ContextItem>().ToList();

  /// <summary>One Context Item row value, or <see langword="null"/> when the metric is zero / undefined.</summary>
  private static string? Value( ContextMetric of, SessionMinute total ) =>
    of switch {
      ContextMetric.KeyPresses => Count( total.KeyPresses ),
      ContextMetric.ModifierPresses => Count( total.ModifierPresses ),
      ContextMetric.Clicks => Count( total.Clicks ),
      ContextMetric.Drags => Count( total.Drags ),
      ContextMetric.ScrollTicks => Count( total.ScrollTicks ),
      ContextMetric.MouseDistance => Count( (int)Math.Round( total.MouseDistance, MidpointRounding.AwayFromZero ), "pt" ),
      ContextMetric.PasteboardChanges => Count( total.PasteboardChanges ),
      ContextMetric.InputActivity => Seconds( total.SamplesWithInput ),
      ContextMetric.FocusedRole => total.DominantRole == FocusedRole.None ? null : total.DominantRole.RawValue(),
      ContextMetric.CharactersAdded => Count( total.CharactersAdded ),
      ContextMetric.ForegroundAudio => Seconds( MediaSeconds( total.SamplesWithForegroundAudio, total ) ),
      _ => Seconds( MediaSeconds( total.SamplesWithForegroundVideo, total ) ),
    };

  /// <summary>
  /// Foreground media samples scaled by the interaction sample count over the media sample count;
  /// 0 when there are no media samples.
  /// </summary>
  private static int MediaSeconds( int samples, SessionMinute of ) =>
    of.MediaSampleCount <= 0 ? 0 : samples * of.InteractionSampleCount / of.MediaSampleCount;

  /// <summary>The count and its plural unit (2 keys · 1 click); <see langword="null"/> at zero.</summary>
  private static string? Counted( int value, string singular, string plural ) =>
    value > 0 ? $"{value} {( value is 1 ? singular : plural )}" : null;

  /// <summary>A count, with its unit when provided, <see langword="null"/> at zero.</summary>
  private static string? Count( int value, string? unit = null ) =>
    value <= 0 ? null : unit is null ? $"{value}" : $"{value} {unit}";

  private static string? Seconds( int value ) => Count( value, "s" );
}
