/*
 * Reads and writes the session state as XML: an appstate root with optional activeProject and
 * uiLanguage elements, where the language is stored as its LCID number. Saving creates the target
 * folder if needed and discards any I/O or XML error without reporting it. Loading returns None
 * when the file is missing or cannot be read or parsed. Otherwise it returns Some, with null
 * fields for any absent element.
 */
using DraviDor;
using DraviDor.Utility;
using System;
using System.IO;
using System.Windows;
using System.Xml.Linq;
using System.Globalization;

namespace DraviDor.Model
{
    public static class ApplicationStateSettings
    {
        public static void SaveUserSettings(UserSettings settings, string file)
        {
            XDocument root = new XDocument(new XElement("appstate"));

            if (settings.ActiveProjectFolder != null)
            {
                root.Element("appstate").Add(new XElement("activeProject", settings.ActiveProjectFolder));
            }

            if (settings.UILanguage != null)
            {
                root.Element("appstate").Add(new XElement("uiLanguage", settings.UILanguage.LCID));
            }

            try
            {
                string directory = Path.GetDirectoryName(file);
                // Creates the folder first because XDocument.Save fails when the directory is
                // missing.
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                root.Save(file);
            }
            catch (Exception)
            {
            }
        }

        public static Option<UserSettings> LoadUserSettings(string file)
        {
            if (!File.Exists(file))
            {
                return new None<UserSettings>();
            }

            try
            {
                string activeProject = null;
                CultureInfo uiLanguage = null;

                XDocument xDoc = XDocument.Load(file);
                // If the file has no appstate root, Element returns null and the chained call
                // throws, which the catch turns into None.
                XElement activeProjectElement = xDoc.Element("appstate").Element("activeProject");

                if (activeProjectElement != null)
                {
                    activeProject = activeProjectElement.Value;
                }

                XElement uiLanguageElement = xDoc.Element("appstate").Element("uiLanguage");
                int languageKey;
                // A missing or non-numeric uiLanguage leaves the language null instead of failing
                // the whole load. An LCID that CultureInfo does not recognize throws, and that
                // ends in None.
                if (uiLanguageElement != null && int.TryParse(uiLanguageElement.Value, out languageKey))
                {
                    uiLanguage = new CultureInfo(languageKey);
                }

                return new Some<UserSettings>(new UserSettings(activeProject, uiLanguage));
            }
            catch
            {
                return new None<UserSettings>();
            }
        }
    }
}
