using System;
using System.Collections.Generic;

namespace RalneTec.Core
{
	/// <summary>
	/// A repository of events.
	/// </summary>
	public interface EventStore
	{
		/// <summary>
		/// Returns the events before the specified event up to the limit.
		/// </summary>
		/// <param name="before">The before to use.</param>
		/// <param name="limit">The limit to use.</param>
		IReadOnlyList<Event> Events(Event? before, int limit);
		/// <summary>
		/// Returns the events that fall within the given interval.
		/// </summary>
		/// <param name="in">The in to use.</param>
		IReadOnlyList<Event> Events(DateInterval @in);
		/// <summary>
		/// Appends the given event.
		/// </summary>
		/// <param name="event">The event to use.</param>
		void Append(Event @event);
		/// <summary>
		/// Remove matching entries.
		/// </summary>
		/// <param name="where">The where to use.</param>
		void Purge(Func<Event, bool> @where);
		/// <summary>
		/// Rewrites the stored events with the provided function.
		/// </summary>
		/// <param name="transform">The transform to use.</param>
		/// <returns>Whether the stored events were rewritten.</returns>
		bool Rewrite(Func<Event, Event?> transform);
	}
}
