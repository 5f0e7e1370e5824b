using System.Text.Json.Serialization;

namespace RalneTec.Core
{
	/// <summary>
	/// An enum that holds the mode families.
	/// </summary>
	[System.Text.Json.Serialization.JsonConverterAttribute(typeof(RawValueEnumConverter<ModeFamily>))]
	public enum ModeFamily
	{
		/// <summary>
		/// A mode family whose name is Producing.
		/// </summary>
		Producing = 0,
		/// <summary>
		/// A mode family whose name is Consuming.
		/// </summary>
		Consuming = 1
	}
}
