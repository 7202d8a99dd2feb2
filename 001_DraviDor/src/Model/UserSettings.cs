using System.Globalization;

namespace DraviDor.Model
{
	/// <summary>
	/// Preferences that need to be persisted across sessions.
	/// </summary>
	public class UserSettings
	{
		/// <summary>
		/// Only readable outside; a change in either preference means building a new instance.
		/// </summary>
		public string ActiveProjectFolder { get; private set; }
		public CultureInfo UILanguage { get; private set; }

		public UserSettings (string activeProjectFolder, CultureInfo uiLanguage)
		{
			ActiveProjectFolder = activeProjectFolder;
			UILanguage = uiLanguage;
		}

	}
}
