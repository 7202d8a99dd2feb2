using System;
using System.Globalization;
using System.IO;
using DraviDor.Model;
using Xunit;

namespace DraviDor.Tests
{
    // Tests that set the edition settings run one at a time.
    [Collection("EditionSettings")]
    public class SettingsTests
    {
        [Fact]
        public void AppStateIsWrittenAndReadBack()
        {
            var file = Path.Combine(Path.GetTempPath(), "dravidor-tests-" + Guid.NewGuid().ToString("N"), "appstate.xml");
            try
            {
                // With no file, loading gives None and does not throw.
                Assert.True(ApplicationStateSettings.LoadUserSettings(file).IsNone);

                // The language is stored and restored by its LCID.
                ApplicationStateSettings.SaveUserSettings(new UserSettings("/library/Walk.dravidor", new CultureInfo(1049)), file);
                var loaded = ApplicationStateSettings.LoadUserSettings(file);

                Assert.Equal("/library/Walk.dravidor", loaded.Value.ActiveProjectFolder);
                Assert.Equal(1049, loaded.Value.UILanguage.LCID);
            }
            finally
            {
                // The save created the missing folder, so it exists here to delete.
                Directory.Delete(Path.GetDirectoryName(file), true);
            }
        }

        [Fact]
        public void TheLibraryFolderComesFromLocalSettingsWithItsPlaceholdersExpanded()
        {
            var folder = Path.Combine(Path.GetTempPath(), "dravidor-tests-" + Guid.NewGuid().ToString("N"));
            var file = Path.Combine(folder, "settings.xml");
            var settings = (AppSkuSettings)Activator.CreateInstance(typeof(AppSkuSettings), true);
            typeof(AppSkuSettings).GetProperty("DefaultDocumentsFolder").SetValue(settings, "$(MyDocuments)/Default Projects/");
            ApplicationConstants.Init(settings);
            // The folder has to exist for the later WriteAllText calls and for the cleanup.
            Directory.CreateDirectory(folder);
            try
            {
                string documents = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                // The file is missing, so the edition's default is used, and $(MyDocuments)
                // expands to the Personal folder.
                Assert.Equal(Path.Combine(documents, "Default Projects/"), DocumentPathParser.GetAbsolutePath(LocalSettings.FromFile(file).DocumentsFolder));

                File.WriteAllText(file, "<settings><documentsFolder>/shared/$(UserName) Projects</documentsFolder></settings>");
                // A placeholder in the middle of a path expands as well.
                Assert.Equal("/shared/" + Environment.UserName + " Projects", DocumentPathParser.GetAbsolutePath(LocalSettings.FromFile(file).DocumentsFolder));

                File.WriteAllText(file, "<settings>");
                // Malformed XML falls back to the edition default. FromFile returns it unexpanded;
                // only GetAbsolutePath expands placeholders.
                Assert.Equal("$(MyDocuments)/Default Projects/", LocalSettings.FromFile(file).DocumentsFolder);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
