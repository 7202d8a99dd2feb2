using System;
using System.Globalization;
using System.IO;
using DraviDor.Model;
using Xunit;

namespace DraviDor.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void AppStateIsWrittenAndReadBack()
        {
            var file = Path.Combine(Path.GetTempPath(), "dravidor-tests-" + Guid.NewGuid().ToString("N"), "appstate.xml");
            try
            {
                Assert.True(ApplicationStateSettings.LoadUserSettings(file).IsNone);

                ApplicationStateSettings.SaveUserSettings(new UserSettings("/library/Walk.dravidor", new CultureInfo(1049)), file);
                var loaded = ApplicationStateSettings.LoadUserSettings(file);

                Assert.Equal("/library/Walk.dravidor", loaded.Value.ActiveProjectFolder);
                Assert.Equal(1049, loaded.Value.UILanguage.LCID);
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(file), true);
            }
        }
    }
}
