namespace RalneTec.Core
{
	/// <summary>
	/// A holder of session minutes.
	/// </summary>
	public interface SessionMinuteSink
	{
		/// <summary>
		/// Adds a minute to the record.
		/// </summary>
		/// <param name="minute">The minute to use.</param>
		void Record(SessionMinute minute);
	}
}
