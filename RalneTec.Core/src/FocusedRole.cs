using System.Text.Json.Serialization;

namespace RalneTec.Core
{
	/// <summary>
	/// An enum that holds the focused roles.
	/// </summary>
	[System.Text.Json.Serialization.JsonConverterAttribute(typeof(RawValueEnumConverter<FocusedRole>))]
	public enum FocusedRole
	{
		/// <summary>
		/// A focused role whose name is Text.
		/// </summary>
		Text = 0,
		/// <summary>
		/// A focused role whose name is Content.
		/// </summary>
		Content = 1,
		/// <summary>
		/// A focused role whose name is Control.
		/// </summary>
		Control = 2,
		/// <summary>
		/// A focused role whose name is None.
		/// </summary>
		None = 3
	}
}
