using System.Text.Json.Serialization;

namespace RalneTec.Core
{
	/// <summary>
	/// Holds the event kind constants.
	/// </summary>
	[System.Text.Json.Serialization.JsonConverterAttribute(typeof(RawValueEnumConverter<EventKind>))]
	public enum EventKind
	{
		/// <summary>
		/// The member whose raw value is started.
		/// </summary>
		Started = 0,
		/// <summary>
		/// The member whose raw value is stopped.
		/// </summary>
		Stopped = 1,
		/// <summary>
		/// The member whose raw value is screen_locked.
		/// </summary>
		[RawValue("screen_locked")]
		ScreenLocked = 2,
		/// <summary>
		/// The member whose raw value is screen_unlocked.
		/// </summary>
		[RawValue("screen_unlocked")]
		ScreenUnlocked = 3,
		/// <summary>
		/// The member whose raw value is slept.
		/// </summary>
		Slept = 4,
		/// <summary>
		/// The member whose raw value is woke.
		/// </summary>
		Woke = 5,
		/// <summary>
		/// The member whose raw value is display_slept.
		/// </summary>
		[RawValue("display_slept")]
		DisplaySlept = 6,
		/// <summary>
		/// The member whose raw value is display_woke.
		/// </summary>
		[RawValue("display_woke")]
		DisplayWoke = 7,
		/// <summary>
		/// The member whose raw value is screensaver_started.
		/// </summary>
		[RawValue("screensaver_started")]
		ScreensaverStarted = 8,
		/// <summary>
		/// The member whose raw value is screensaver_stopped.
		/// </summary>
		[RawValue("screensaver_stopped")]
		ScreensaverStopped = 9,
		/// <summary>
		/// The member whose raw value is session_start.
		/// </summary>
		[RawValue("session_start")]
		SessionStart = 10,
		/// <summary>
		/// The member whose raw value is session_end.
		/// </summary>
		[RawValue("session_end")]
		SessionEnd = 11,
		/// <summary>
		/// The member whose raw value is audio_output_start.
		/// </summary>
		[RawValue("audio_output_start")]
		AudioOutputStart = 12,
		/// <summary>
		/// The member whose raw value is audio_output_stop.
		/// </summary>
		[RawValue("audio_output_stop")]
		AudioOutputStop = 13,
		/// <summary>
		/// The member whose raw value is audio_input_start.
		/// </summary>
		[RawValue("audio_input_start")]
		AudioInputStart = 14,
		/// <summary>
		/// The member whose raw value is audio_input_stop.
		/// </summary>
		[RawValue("audio_input_stop")]
		AudioInputStop = 15,
		/// <summary>
		/// The member whose raw value is video_start.
		/// </summary>
		[RawValue("video_start")]
		VideoStart = 16,
		/// <summary>
		/// The member whose raw value is video_stop.
		/// </summary>
		[RawValue("video_stop")]
		VideoStop = 17
	}

	/// <summary>
	/// Holds the session start reason constants.
	/// </summary>
	[System.Text.Json.Serialization.JsonConverterAttribute(typeof(RawValueEnumConverter<SessionStartReason>))]
	public enum SessionStartReason
	{
		/// <summary>
		/// The member whose raw value is app_switch.
		/// </summary>
		[RawValue("app_switch")]
		AppSwitch = 0,
		/// <summary>
		/// The member whose raw value is window_switch.
		/// </summary>
		[RawValue("window_switch")]
		WindowSwitch = 1,
		/// <summary>
		/// The member whose raw value is title_change.
		/// </summary>
		[RawValue("title_change")]
		TitleChange = 2,
		/// <summary>
		/// The member whose raw value is logging_started.
		/// </summary>
		[RawValue("logging_started")]
		LoggingStarted = 3,
		/// <summary>
		/// The member whose raw value is resumed.
		/// </summary>
		Resumed = 4
	}

	/// <summary>
	/// Holds the session end reason constants.
	/// </summary>
	[System.Text.Json.Serialization.JsonConverterAttribute(typeof(RawValueEnumConverter<SessionEndReason>))]
	public enum SessionEndReason
	{
		/// <summary>
		/// The member whose raw value is focus_change.
		/// </summary>
		[RawValue("focus_change")]
		FocusChange = 0,
		/// <summary>
		/// The member whose raw value is screen_locked.
		/// </summary>
		[RawValue("screen_locked")]
		ScreenLocked = 1,
		/// <summary>
		/// The member whose raw value is screensaver_started.
		/// </summary>
		[RawValue("screensaver_started")]
		ScreensaverStarted = 2,
		/// <summary>
		/// The member whose raw value is display_slept.
		/// </summary>
		[RawValue("display_slept")]
		DisplaySlept = 3,
		/// <summary>
		/// The member whose raw value is slept.
		/// </summary>
		Slept = 4,
		/// <summary>
		/// The member whose raw value is logging_stopped.
		/// </summary>
		[RawValue("logging_stopped")]
		LoggingStopped = 5
	}

	/// <summary>
	/// Holds the media stream constants.
	/// </summary>
	[System.Text.Json.Serialization.JsonConverterAttribute(typeof(RawValueEnumConverter<MediaStream>))]
	public enum MediaStream
	{
		/// <summary>
		/// The member whose raw value is audio_output.
		/// </summary>
		[RawValue("audio_output")]
		AudioOutput = 0,
		/// <summary>
		/// The member whose raw value is audio_input.
		/// </summary>
		[RawValue("audio_input")]
		AudioInput = 1,
		/// <summary>
		/// The member whose raw value is video.
		/// </summary>
		Video = 2
	}
}
