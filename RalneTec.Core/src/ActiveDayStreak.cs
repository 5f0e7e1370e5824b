using System;

namespace RalneTec.Core
{
	/// <summary>
	/// A record that represents active day streak.
	/// </summary>
	public sealed record ActiveDayStreak
	{
		/// <summary>
		/// Gets the identifier.
		/// </summary>
		public DateTimeOffset Id => FirstDay;
		/// <summary>
		/// Gets the first day.
		/// </summary>
		public DateTimeOffset FirstDay { get; init; }
		/// <summary>
		/// Gets the last day.
		/// </summary>
		public DateTimeOffset LastDay { get; init; }
		/// <summary>
		/// Gets the days.
		/// </summary>
		public int Days { get; init; }

		/// <summary>
		/// Initializes a new instance of the ActiveDayStreak class.
		/// </summary>
		public ActiveDayStreak(DateTimeOffset firstDay, DateTimeOffset lastDay, int days)
		{
			// FirstDay doubles as Id; Days is stored as given and is not derived from FirstDay and
			// LastDay here.
			FirstDay = firstDay;
			LastDay = lastDay;
			Days = days;
		}
	}
}
