namespace RalneTec.Core
{
	/// <summary>
	/// A surface that accepts an event.
	/// </summary>
	public interface EventSink
	{
		/// <summary>
		/// Adds to the record.
		/// </summary>
		/// <param name="event">The event to use.</param>
		void Record(Event @event);
	}
}
