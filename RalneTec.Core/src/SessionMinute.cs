using System.Text.Json.Serialization;

namespace RalneTec.Core;

/// <summary>
/// One session's activity counters within one minute, as the collector records them: the sample
/// counts, the input counts, and what the focus and foreground media held.
/// </summary>
[JsonConverter(typeof(SessionMinuteJsonConverter))]
public sealed record SessionMinute
{
    public SessionMinute(
        Guid sessionIdentifier,
        DateTimeOffset minuteStart,
        string deviceIdentifier,
        string? timezone,
        int interactionSampleCount,
        int samplesWithInput,
        int samplesWithKeyPresses,
        int samplesWithPointerActions,
        int samplesWithScrollTicks,
        int keyPresses,
        int modifierPresses,
        int clicks,
        int drags,
        int scrollTicks,
        double mouseDistance,
        int pasteboardChanges,
        int focusSampleCount,
        int samplesWithTextFocus,
        int samplesWithContentFocus,
        int samplesWithControlFocus,
        int charactersAdded,
        int mediaSampleCount,
        int samplesWithForegroundAudio,
        int samplesWithForegroundVideo
    )
    {
        SessionIdentifier = sessionIdentifier;
        MinuteStart = minuteStart;
        DeviceIdentifier = deviceIdentifier;
        Timezone = timezone;
        InteractionSampleCount = interactionSampleCount;
        SamplesWithInput = samplesWithInput;
        SamplesWithKeyPresses = samplesWithKeyPresses;
        SamplesWithPointerActions = samplesWithPointerActions;
        SamplesWithScrollTicks = samplesWithScrollTicks;
        KeyPresses = keyPresses;
        ModifierPresses = modifierPresses;
        Clicks = clicks;
        Drags = drags;
        ScrollTicks = scrollTicks;
        MouseDistance = mouseDistance;
        PasteboardChanges = pasteboardChanges;
        FocusSampleCount = focusSampleCount;
        SamplesWithTextFocus = samplesWithTextFocus;
        SamplesWithContentFocus = samplesWithContentFocus;
        SamplesWithControlFocus = samplesWithControlFocus;
        CharactersAdded = charactersAdded;
        MediaSampleCount = mediaSampleCount;
        SamplesWithForegroundAudio = samplesWithForegroundAudio;
        SamplesWithForegroundVideo = samplesWithForegroundVideo;
    }

    public Guid SessionIdentifier { get; init; }
    public DateTimeOffset MinuteStart { get; init; }
    public string DeviceIdentifier { get; init; }
    public string? Timezone { get; init; }
    public int InteractionSampleCount { get; init; }
    public int SamplesWithInput { get; init; }
    public int SamplesWithKeyPresses { get; init; }
    public int SamplesWithPointerActions { get; init; }
    public int SamplesWithScrollTicks { get; init; }
    public int KeyPresses { get; init; }
    public int ModifierPresses { get; init; }
    public int Clicks { get; init; }
    public int Drags { get; init; }
    public int ScrollTicks { get; init; }
    public double MouseDistance { get; init; }
    public int PasteboardChanges { get; init; }
    public int FocusSampleCount { get; init; }
    public int SamplesWithTextFocus { get; init; }
    public int SamplesWithContentFocus { get; init; }
    public int SamplesWithControlFocus { get; init; }
    public int CharactersAdded { get; init; }
    public int MediaSampleCount { get; init; }
    public int SamplesWithForegroundAudio { get; init; }
    public int SamplesWithForegroundVideo { get; init; }

    /// <summary>
    /// Seconds of the minute that were observed: one second per interaction sample, capped at 60.
    /// </summary>
    public int ObservedSeconds => Math.Min(InteractionSampleCount, 60);

    /// <summary>
    /// The share of observed seconds with input; 0 when nothing was observed.
    /// </summary>
    public double InputShare => ObservedSeconds == 0 ? 0 : (double)SamplesWithInput / ObservedSeconds;

    /// <summary>
    /// The focus role held for the most samples; a tie keeps the first of text, content, control,
    /// and a minute with no focus samples has none.
    /// </summary>
    public FocusedRole DominantRole
    {
        get
        {
            var role = FocusedRole.None;
            var most = 0;
            foreach (var (candidate, samples) in new[]
                     {
                         (FocusedRole.Text, SamplesWithTextFocus),
                         (FocusedRole.Content, SamplesWithContentFocus),
                         (FocusedRole.Control, SamplesWithControlFocus),
                     })
            {
                if (samples > most) (role, most) = (candidate, samples);
            }
            return role;
        }
    }

    /// <summary>
    /// The minute with only its input counts kept: what the focus held (its roles and the
    /// characters added to it) and the foreground media samples are cleared.
    /// </summary>
    public SessionMinute CountsOnly => this with
    {
        FocusSampleCount = 0,
        SamplesWithTextFocus = 0,
        SamplesWithContentFocus = 0,
        SamplesWithControlFocus = 0,
        CharactersAdded = 0,
        MediaSampleCount = 0,
        SamplesWithForegroundAudio = 0,
        SamplesWithForegroundVideo = 0,
    };

    /// <summary>
    /// This minute with every counter of <paramref name="other"/> added; the identity fields
    /// (session, minute start, device, time zone) stay this minute's.
    /// </summary>
    public SessionMinute Adding(SessionMinute other) => this with
    {
        InteractionSampleCount = InteractionSampleCount + other.InteractionSampleCount,
        SamplesWithInput = SamplesWithInput + other.SamplesWithInput,
        SamplesWithKeyPresses = SamplesWithKeyPresses + other.SamplesWithKeyPresses,
        SamplesWithPointerActions = SamplesWithPointerActions + other.SamplesWithPointerActions,
        SamplesWithScrollTicks = SamplesWithScrollTicks + other.SamplesWithScrollTicks,
        KeyPresses = KeyPresses + other.KeyPresses,
        ModifierPresses = ModifierPresses + other.ModifierPresses,
        Clicks = Clicks + other.Clicks,
        Drags = Drags + other.Drags,
        ScrollTicks = ScrollTicks + other.ScrollTicks,
        MouseDistance = MouseDistance + other.MouseDistance,
        PasteboardChanges = PasteboardChanges + other.PasteboardChanges,
        FocusSampleCount = FocusSampleCount + other.FocusSampleCount,
        SamplesWithTextFocus = SamplesWithTextFocus + other.SamplesWithTextFocus,
        SamplesWithContentFocus = SamplesWithContentFocus + other.SamplesWithContentFocus,
        SamplesWithControlFocus = SamplesWithControlFocus + other.SamplesWithControlFocus,
        CharactersAdded = CharactersAdded + other.CharactersAdded,
        MediaSampleCount = MediaSampleCount + other.MediaSampleCount,
        SamplesWithForegroundAudio = SamplesWithForegroundAudio + other.SamplesWithForegroundAudio,
        SamplesWithForegroundVideo = SamplesWithForegroundVideo + other.SamplesWithForegroundVideo,
    };
}
