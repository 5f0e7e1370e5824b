using System;

namespace RalneTec.Core
{
	/// <summary>
	/// A record that represents personal best.
	/// </summary>
	public sealed record PersonalBest
	{
		/// <summary>
		/// Gets the identifier.
		/// </summary>
		public string Id { get; init; }
		/// <summary>
		/// Gets the title.
		/// </summary>
		public string Title { get; init; }
		/// <summary>
		/// Gets the value.
		/// </summary>
		public string Value { get; init; }
		/// <summary>
		/// Gets the date.
		/// </summary>
		public DateTimeOffset? Date { get; init; }

		/// <summary>
		/// Initializes a new instance of the PersonalBest class.
		/// </summary>
		public PersonalBest(string id, string title, string value, DateTimeOffset? date)
		{
			// Id is stored as passed, unlike the other records whose Id is derived; Date may be
			// null.
			Id = id;
			Title = title;
			Value = value;
			Date = date;
		}
	}
}
