using System.Text.Json.Serialization;

namespace RalneTec.Core
{
	/// <summary>
	/// An enum that holds the modes.
	/// </summary>
	[System.Text.Json.Serialization.JsonConverterAttribute(typeof(RawValueEnumConverter<Mode>))]
	public enum Mode
	{
		/// <summary>
		/// A mode whose name is Typing.
		/// </summary>
		Typing = 0,
		/// <summary>
		/// A mode whose name is Clicking.
		/// </summary>
		Clicking = 1,
		/// <summary>
		/// A mode whose name is Scrolling.
		/// </summary>
		Scrolling = 2,
		/// <summary>
		/// A mode whose name is Navigating.
		/// </summary>
		Navigating = 3,
		/// <summary>
		/// A mode whose name is Talking.
		/// </summary>
		Talking = 4,
		/// <summary>
		/// A mode whose name is Watching.
		/// </summary>
		Watching = 5,
		/// <summary>
		/// A mode whose name is Pausing.
		/// </summary>
		Pausing = 6,
		/// <summary>
		/// A mode whose name is Idle.
		/// </summary>
		Idle = 7,
		/// <summary>
		/// A mode whose name is Absent.
		/// </summary>
		Absent = 8
	}
}
