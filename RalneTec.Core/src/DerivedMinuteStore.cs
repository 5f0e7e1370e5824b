using System.Collections.Generic;

namespace RalneTec.Core
{
	/// <summary>
	/// A holder of derived minutes.
	/// </summary>
	public interface DerivedMinuteStore
	{
		/// <summary>
		/// Returns the minutes.
		/// </summary>
		/// <param name="forDay">The for day to use.</param>
		IReadOnlyList<DerivedMinute> Minutes(System.DateTimeOffset forDay);
		/// <summary>
		/// Saves the given minutes for the specified day.
		/// </summary>
		/// <param name="minutes">The minutes to use.</param>
		/// <param name="forDay">The for day to use.</param>
		void Save(IReadOnlyList<DerivedMinute> minutes, System.DateTimeOffset forDay);
	}
}
