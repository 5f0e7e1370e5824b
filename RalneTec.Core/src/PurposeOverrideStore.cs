namespace RalneTec.Core
{
	/// <summary>
	/// A store for purpose overrides.
	/// </summary>
	public interface PurposeOverrideStore
	{
		/// <summary>
		/// Loads the purpose overrides.
		/// </summary>
		PurposeTable Load();
		/// <summary>
		/// Saves the given purpose overrides.
		/// </summary>
		/// <param name="overrides">The overrides to save.</param>
		void Save(PurposeTable overrides);
	}
}
