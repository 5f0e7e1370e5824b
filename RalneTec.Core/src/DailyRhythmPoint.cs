namespace RalneTec.Core
{
	/// <summary>
	/// A record that represents daily rhythm point.
	/// </summary>
	public sealed record DailyRhythmPoint
	{
		/// <summary>
		/// Gets the identifier.
		/// </summary>
		public int Id => Hour;
		/// <summary>
		/// Gets the hour.
		/// </summary>
		public int Hour { get; init; }
		/// <summary>
		/// Gets the active minutes per day.
		/// </summary>
		public double ActiveMinutesPerDay { get; init; }
		/// <summary>
		/// Gets the average intensity.
		/// </summary>
		public double AverageIntensity { get; init; }
		/// <summary>
		/// Gets the locked in starts per day.
		/// </summary>
		public double LockedInStartsPerDay { get; init; }

		/// <summary>
		/// Initializes a new instance of the DailyRhythmPoint class.
		/// </summary>
		public DailyRhythmPoint(int hour, double activeMinutesPerDay, double averageIntensity, double lockedInStartsPerDay)
		{
			// Hour also serves as Id, so changing it changes the point's identity; two points for
			// the same hour share one Id.
			Hour = hour;
			ActiveMinutesPerDay = activeMinutesPerDay;
			AverageIntensity = averageIntensity;
			LockedInStartsPerDay = lockedInStartsPerDay;
		}
	}
}
