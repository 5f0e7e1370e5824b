namespace RalneTec.Core
{
	/// <summary>
	/// A record that represents recommendation.
	/// </summary>
	public sealed record Recommendation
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
		/// Gets the detail.
		/// </summary>
		public string Detail { get; init; }

		/// <summary>
		/// Initializes a new instance of the Recommendation class.
		/// </summary>
		public Recommendation(string id, string title, string detail)
		{
			// All three strings are stored as passed; Id is supplied by the caller rather than
			// derived.
			Id = id;
			Title = title;
			Detail = detail;
		}
	}
}
