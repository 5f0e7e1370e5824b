using System.Text.Json.Serialization;

namespace RalneTec.Core
{
	/// <summary>
	/// Holds the trend range constants.
	/// </summary>
	public enum TrendRange
	{
		/// <summary>
		/// The member whose raw value is 1h.
		/// </summary>
		[RawValue("1h")]
		Hour,
		/// <summary>
		/// The member whose raw value is 1d.
		/// </summary>
		[RawValue("1d")]
		Day,
		/// <summary>
		/// The member whose raw value is 1w.
		/// </summary>
		[RawValue("1w")]
		Week,
		/// <summary>
		/// The member whose raw value is 1m.
		/// </summary>
		[RawValue("1m")]
		Month,
		/// <summary>
		/// The member whose raw value is 1y.
		/// </summary>
		[RawValue("1y")]
		Year
	}

	/// <summary>
	/// An enum that holds the purposes.
	/// </summary>
	[System.Text.Json.Serialization.JsonConverterAttribute(typeof(RawValueEnumConverter<Purpose>))]
	public enum Purpose
	{
		/// <summary>
		/// A purpose whose name is Build.
		/// </summary>
		Build = 0,
		/// <summary>
		/// A purpose whose name is Design.
		/// </summary>
		Design = 1,
		/// <summary>
		/// A purpose whose name is Write.
		/// </summary>
		Write = 2,
		/// <summary>
		/// A purpose whose name is Communicate.
		/// </summary>
		Communicate = 3,
		/// <summary>
		/// A purpose whose name is Meet.
		/// </summary>
		Meet = 4,
		/// <summary>
		/// A purpose whose name is Plan.
		/// </summary>
		Plan = 5,
		/// <summary>
		/// A purpose whose name is Research.
		/// </summary>
		Research = 6,
		/// <summary>
		/// A purpose whose name is Learn.
		/// </summary>
		Learn = 7,
		/// <summary>
		/// A purpose whose name is Review.
		/// </summary>
		Review = 8,
		/// <summary>
		/// A purpose whose name is Analyze.
		/// </summary>
		Analyze = 9,
		/// <summary>
		/// A purpose whose name is Admin.
		/// </summary>
		Admin = 10,
		/// <summary>
		/// A purpose whose name is Entertainment.
		/// </summary>
		Entertainment = 11,
		/// <summary>
		/// A purpose whose name is Browse.
		/// </summary>
		Browse = 12,
		/// <summary>
		/// A purpose whose name is Utility.
		/// </summary>
		Utility = 13,
		/// <summary>
		/// A purpose whose name is Unknown.
		/// </summary>
		Unknown = 14
	}
}
