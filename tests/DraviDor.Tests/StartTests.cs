using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using DraviDor.DebugConsole;
using DraviDor.Model;
using Xunit;

namespace DraviDor.Tests
{
    public class StartTests
    {
        [Fact]
        public void SoftwareInAnyCaseForcesSoftwareRenderingAndTheLastFileWins()
        {
            // "SoftWare" is matched in any case. Every other argument is taken as a file, and a
            // later one replaces an earlier one.
            var options = new CommandLineOptions(new[] { "first.dravidor", "SoftWare", "second.dravidor" });
            Assert.True(options.ForceSoftwareRendering);
            Assert.Equal("second.dravidor", options.FileToLoad);

            var none = new CommandLineOptions(new string[0]);
            Assert.False(none.ForceSoftwareRendering);
            // With no arguments there is no file and no forced software rendering.
            Assert.Null(none.FileToLoad);
        }

        [Fact]
        public void TheDebugConsoleRunsCommandsAndReportsWrongInput()
        {
            var model = new DebugConsoleModel();
            string output = null;
            // The latest text holds all output so far, which is why it is split into lines below.
            model.OutputText().Subscribe(text => output = text);
            // The program's console commands, registered as the start registers them.
            Type[] types;
            try
            {
                types = typeof(DebugConsoleModel).Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // Mono lacks WPF, so the program's view types don't load; the console's do.
                types = e.Types.Where(type => type != null).ToArray();
            }
            // The commands type is found by its constructor signature, so it need not be named
            // here. Single requires exactly one match.
            var commandsType = types.Single(type =>
                type.Namespace == "DraviDor.DebugConsole" && type.GetConstructor(new[] { typeof(DebugConsoleModel), typeof(AppCommands), typeof(AppQueries), typeof(ApplicationModel) }) != null);
            // The other three arguments are null, so the commands issued here must not touch them.
            Activator.CreateInstance(commandsType, model, null, null, null);

            // Each command is echoed. An error is printed indented under it, and "gc" with no
            // arguments prints only its echo.
            model.IssueCommand("gc");
            model.IssueCommand("dance");
            model.IssueCommand("perfc maybe");
            model.IssueCommand("perfc on off");
            model.IssueCommand("gc now");

            // RemoveEmptyEntries drops blank lines between entries.
            Assert.Equal(new[] { "gc", "dance", "  Command not recognized", "perfc maybe", "  Error parsing argument 1",
                "perfc on off", "  Function expects 1 arguments", "gc now", "  Function expects 0 arguments" },
                output.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
            // The command's exception arrives wrapped in a TargetInvocationException, as a
            // reflection call wraps it.
            var crash = Assert.Throws<TargetInvocationException>(() => model.IssueCommand("crash"));
            Assert.IsType<ApplicationException>(crash.InnerException);
        }

        [Fact]
        public void TheLogFileIsCreatedWithAFreshNameEachTime()
        {
            var folder = Path.Combine(Path.GetTempPath(), "dravidor-tests-" + Guid.NewGuid().ToString("N"), "log");
            var settings = (AppSkuSettings)Activator.CreateInstance(typeof(AppSkuSettings), true);
            typeof(AppSkuSettings).GetProperty("LogDirectory").SetValue(settings, folder);
            typeof(AppSkuSettings).GetProperty("LogPrefix").SetValue(settings, "test");
            try
            {
                string first, second;
                // Two Inits in a row must yield different names. The entry written through the
                // first must land in the first file.
                ViewLogInitializer.Init(out first, settings).LogInfo("first");
                ViewLogInitializer.Init(out second, settings);

                Assert.NotEqual(first, second);
                Assert.StartsWith("test-log_", Path.GetFileName(first));
                Assert.Equal(2, Directory.GetFiles(folder).Length);
                // FileShare.ReadWrite lets the file be read while the logger may still hold it
                // open for writing.
                using (var reader = new StreamReader(new FileStream(first, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    Assert.Contains("first", reader.ReadToEnd());
                }
            }
            finally
            {
                // This deletes the parent of "log", the whole temporary folder.
                Directory.Delete(Path.GetDirectoryName(folder), true);
            }
        }

        [Fact]
        public void TranslationsFollowTheInterfaceLanguageAndFallBackToEnglish()
        {
            DraviDor.Localization.LocalizationControl.Init();

            DraviDor.Localization.LocalizationControl.ChangeLanguageTo(new CultureInfo("zh"));
            Assert.Equal("项目", XamlTranslate.TranslationManager.TranslateString("NewProjectName"));

            DraviDor.Localization.LocalizationControl.ChangeLanguageTo(new CultureInfo("ru-RU"));
            // ru-RU narrows to the neutral "ru".
            Assert.Equal("ru", XamlTranslate.TranslationManager.Instance.CurrentLanguage.Name);
            string russian = XamlTranslate.TranslationManager.TranslateString("NewProjectName");

            DraviDor.Localization.LocalizationControl.ChangeLanguageTo(new CultureInfo("fr-FR"));
            // fr-FR has no translation, so English is chosen.
            Assert.Equal("en", XamlTranslate.TranslationManager.Instance.CurrentLanguage.Name);
            Assert.Equal("Project", XamlTranslate.TranslationManager.TranslateString("NewProjectName"));
            // The Russian text differs from the English, which shows the switch to Russian took
            // effect.
            Assert.NotEqual("Project", russian);
        }
    }
}
