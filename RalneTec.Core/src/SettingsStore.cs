namespace RalneTec.Core
{
	/// <summary>
	/// A store for settings.
	/// </summary>
	public interface SettingsStore
	{
		/// <summary>
		/// Loads the settings.
		/// </summary>
		AppSettings Load();
		/// <summary>
		/// Saves the given settings.
		/// </summary>
		/// <param name="settings">The settings to use.</param>
		void Save(AppSettings settings);
	}
}
