using System;
using System.Collections.Generic;

namespace RalneTec.Core
{
	/// <summary>
	/// A repository of session minutes.
	/// </summary>
	public interface SessionMinuteStore
	{
		/// <summary>
		/// Returns the minutes that fall within the given interval.
		/// </summary>
		/// <param name="in">The in to use.</param>
		IReadOnlyList<SessionMinute> Minutes(DateInterval @in);
		/// <summary>
		/// Appends the given minute.
		/// </summary>
		/// <param name="minute">The minute to use.</param>
		void Append(SessionMinute minute);
		/// <summary>
		/// Remove matching entries.
		/// </summary>
		/// <param name="where">The where to use.</param>
		void Purge(Func<SessionMinute, bool> @where);
		/// <summary>
		/// Rewrites the stored minutes with the provided function.
		/// </summary>
		/// <param name="transform">The transform to use.</param>
		void Rewrite(Func<SessionMinute, SessionMinute?> transform);
	}
}
