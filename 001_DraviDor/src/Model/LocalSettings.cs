/*
 * Loads per-machine settings from an XML file; only the documents folder is read. A missing file,
 * XML that fails to load or a missing documentsFolder element leaves the default folder in place.
 */
using System.IO;
using System.Xml.Linq;

namespace DraviDor.Model
{
	public class LocalSettings
	{
        public string DocumentsFolder { get; set; }

		private LocalSettings()
		{
            DocumentsFolder = ApplicationConstants.SkuSettings.DefaultDocumentsFolder;
		}

		public static LocalSettings FromFile(string file)
		{
			var result = new LocalSettings();
			if (!File.Exists(file))
			{
				return result;
			}

			try
			{
				// If the root element isn't "settings", root is null, and the exception that
				// follows is caught, so the default folder stays.
				var root = XDocument.Load(file).Element("settings");
                var docFolderElement = root.Element("documentsFolder");
                if (docFolderElement != null) result.DocumentsFolder = docFolderElement.Value;
			}
			catch
			{
			}
			return result;
		}
	}
}
