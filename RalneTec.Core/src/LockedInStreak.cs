using System;

namespace RalneTec.Core
{
	/// <summary>
	/// A record that represents locked in streak.
	/// </summary>
	public sealed record LockedInStreak
	{
		/// <summary>
		/// Gets the identifier.
		/// </summary>
		public DateTimeOffset Id => Start;
		/// <summary>
		/// Gets the start.
		/// </summary>
		public DateTimeOffset Start { get; init; }
		/// <summary>
		/// Gets the end.
		/// </summary>
		public DateTimeOffset End { get; init; }
		/// <summary>
		/// Gets the peak.
		/// </summary>
		public double Peak { get; init; }
		/// <summary>
		/// Gets the minutes.
		/// </summary>
		public int Minutes => (int)System.Math.Floor(DateExtensions.TimeIntervalSince(End, Start) / 60d);

		/// <summary>
		/// Initializes a new instance of the LockedInStreak class.
		/// </summary>
		public LockedInStreak(DateTimeOffset start, DateTimeOffset end, double peak)
		{
			// Start doubles as Id, and Minutes is derived from End minus Start with the fraction
			// floored, so a 90-second streak reports 1.
			Start = start;
			End = end;
			Peak = peak;
		}
	}
}
