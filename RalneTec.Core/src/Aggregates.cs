namespace RalneTec.Core
{
	/// <summary>
	/// An enum that holds the context metrics.
	/// </summary>
	[System.Text.Json.Serialization.JsonConverterAttribute(typeof(RawValueEnumConverter<ContextMetric>))]
	public enum ContextMetric
	{
		/// <summary>
		/// A context metric that holds the key presses.
		/// </summary>
		KeyPresses = 0,
		/// <summary>
		/// A context metric that holds the modifier presses.
		/// </summary>
		ModifierPresses = 1,
		/// <summary>
		/// A context metric that holds the clicks.
		/// </summary>
		Clicks = 2,
		/// <summary>
		/// A context metric that holds the drags.
		/// </summary>
		Drags = 3,
		/// <summary>
		/// A context metric that holds the scroll ticks.
		/// </summary>
		ScrollTicks = 4,
		/// <summary>
		/// A context metric that holds the mouse distance.
		/// </summary>
		MouseDistance = 5,
		/// <summary>
		/// A context metric that holds the pasteboard changes.
		/// </summary>
		PasteboardChanges = 6,
		/// <summary>
		/// A context metric that holds the input activity.
		/// </summary>
		InputActivity = 7,
		/// <summary>
		/// A context metric that holds the focused role.
		/// </summary>
		FocusedRole = 8,
		/// <summary>
		/// A context metric that holds the characters added.
		/// </summary>
		CharactersAdded = 9,
		/// <summary>
		/// A context metric that holds the foreground audio.
		/// </summary>
		ForegroundAudio = 10,
		/// <summary>
		/// A context metric that holds the foreground video.
		/// </summary>
		ForegroundVideo = 11
	}

	/// <summary>
	/// One of the four meters the app tracks.
	/// </summary>
	public enum Meter
	{
		/// <summary>
		/// A meter whose name is LockedIn.
		/// </summary>
		LockedIn = 0,
		/// <summary>
		/// A meter whose name is Productivity.
		/// </summary>
		Productivity = 1,
		/// <summary>
		/// A meter whose name is DeepInThought.
		/// </summary>
		DeepInThought = 2,
		/// <summary>
		/// A meter whose name is Chaos.
		/// </summary>
		Chaos = 3
	}
}
