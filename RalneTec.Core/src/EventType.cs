using System.Text.Json.Serialization;

namespace RalneTec.Core
{
	/// <summary>
	/// An enum that holds the event types.
	/// </summary>
	[System.Text.Json.Serialization.JsonConverterAttribute(typeof(RawValueEnumConverter<EventType>))]
	public enum EventType
	{
		/// <summary>
		/// An event type whose name is Lifecycle.
		/// </summary>
		Lifecycle = 0,
		/// <summary>
		/// An event type whose name is Sessions.
		/// </summary>
		Sessions = 1,
		/// <summary>
		/// An event type whose name is WindowSwitches.
		/// </summary>
		WindowSwitches = 2,
		/// <summary>
		/// An event type whose name is TitleChanges.
		/// </summary>
		TitleChanges = 3,
		/// <summary>
		/// An event type whose name is ScreenLock.
		/// </summary>
		ScreenLock = 4,
		/// <summary>
		/// An event type whose name is Sleep.
		/// </summary>
		Sleep = 5,
		/// <summary>
		/// An event type whose name is DisplaySleep.
		/// </summary>
		DisplaySleep = 6,
		/// <summary>
		/// An event type whose name is Screensaver.
		/// </summary>
		Screensaver = 7,
		/// <summary>
		/// An event type whose name is AudioOutput.
		/// </summary>
		AudioOutput = 8,
		/// <summary>
		/// An event type whose name is AudioInput.
		/// </summary>
		AudioInput = 9,
		/// <summary>
		/// An event type whose name is Video.
		/// </summary>
		Video = 10
	}
}
