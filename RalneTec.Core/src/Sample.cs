/*
 * Records one minute of activity on one device as a flat set of counters: key and pointer input,
 * scrolling, focus changes, typed characters, audio, video and microphone time, and idle minutes.
 * Only the minute start and device identifier are required; every other count defaults to zero.
 * The constructor fills in the timezone and normalizes the focused app name. JSON reading and
 * writing go through SampleJsonConverter.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace RalneTec.Core;

/// One minute of activity.
[JsonConverter(typeof(SampleJsonConverter))]
public sealed record Sample
{
    /// <summary>
    /// Callers that pass arguments by position depend on this parameter order, which differs from
    /// the property order.
    /// </summary>
    public Sample(DateTimeOffset minuteStart, string deviceIdentifier, string? timezone = null, int keyPresses = 0,
        int modifierPresses = 0, int clicks = 0, int drags = 0, int scrollTicks = 0, double mouseDistance = 0,
        int pasteboardChanges = 0, int inputActiveSeconds = 0, int keyPressSeconds = 0, int pointerSeconds = 0,
        int scrollSeconds = 0, int focusSwitches = 0, int switchSeconds = 0, string? focusedApp = null,
        FocusedRole focusedRole = FocusedRole.None, int charactersAdded = 0, int focusedAppOutputSeconds = 0,
        int focusedAppVideoSeconds = 0, int microphoneSeconds = 0, int idleMinutes = 0)
    {
        MinuteStart = minuteStart;
        // A null timezone is replaced with the current one when the sample is built, not when it
        // is read back.
        Timezone = timezone ?? TimeZoneIdentifiers.Current;
        DeviceIdentifier = deviceIdentifier;
        KeyPresses = keyPresses;
        ModifierPresses = modifierPresses;
        Clicks = clicks;
        Drags = drags;
        ScrollTicks = scrollTicks;
        MouseDistance = mouseDistance;
        PasteboardChanges = pasteboardChanges;
        InputActiveSeconds = inputActiveSeconds;
        KeyPressSeconds = keyPressSeconds;
        PointerSeconds = pointerSeconds;
        ScrollSeconds = scrollSeconds;
        FocusSwitches = focusSwitches;
        SwitchSeconds = switchSeconds;
        // The focused app name is passed through Text.NonEmpty instead of being stored as given.
        FocusedApp = Text.NonEmpty(focusedApp);
        FocusedRole = focusedRole;
        CharactersAdded = charactersAdded;
        FocusedAppOutputSeconds = focusedAppOutputSeconds;
        FocusedAppVideoSeconds = focusedAppVideoSeconds;
        MicrophoneSeconds = microphoneSeconds;
        IdleMinutes = idleMinutes;
    }

    /// <summary>
    /// Id is just the minute start, so samples from different devices for the same minute share an
    /// Id.
    /// </summary>
    public DateTimeOffset Id => MinuteStart;

    public DateTimeOffset MinuteStart { get; init; }
    public string? Timezone { get; init; }
    public string DeviceIdentifier { get; init; }
    public int KeyPresses { get; init; }
    public int ModifierPresses { get; init; }
    public int Clicks { get; init; }
    public int Drags { get; init; }
    public int ScrollTicks { get; init; }
    public double MouseDistance { get; init; }
    public int PasteboardChanges { get; init; }
    public int InputActiveSeconds { get; init; }
    public int KeyPressSeconds { get; init; }
    public int PointerSeconds { get; init; }
    public int ScrollSeconds { get; init; }
    public int FocusSwitches { get; init; }
    public int SwitchSeconds { get; init; }
    public string? FocusedApp { get; init; }
    public FocusedRole FocusedRole { get; init; }
    public int CharactersAdded { get; init; }
    public int FocusedAppOutputSeconds { get; init; }
    public int FocusedAppVideoSeconds { get; init; }
    public int MicrophoneSeconds { get; init; }
    /// <summary>
    /// This count is in minutes, while the other duration fields are in seconds.
    /// </summary>
    public int IdleMinutes { get; init; }
}
