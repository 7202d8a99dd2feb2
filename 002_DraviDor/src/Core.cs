/*
 * Starts the application in two phases. Init runs localization, reads the SKU settings, opens the
 * log, sets constants and error reporting, then shows the main window and queues FullStartup on
 * the dispatcher at idle priority, so the window can draw before the slower setup begins.
 * FullStartup builds the application model around the window handle and the shared logger,
 * forwards UI language changes to error reporting and localization, creates the command, query,
 * debug console and controller objects, and loads the requested file last. CommandLineOptions
 * turns the raw arguments into the two settings FullStartup reads.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using DraviDor.Controllers;
using DraviDor.DebugConsole;
using DraviDor.Errors;
using DraviDor.Localization;
using DraviDor.Logging;
using DraviDor.Model;
using DraviDor.View;

namespace DraviDor
{
    public static class AppCore
    {
        public static void Init(CancellationToken appLifetime, CommandLineOptions cmdOptions)
        {
            LocalizationControl.Init();
            var skuSettings = GetSkuSettings();
            // The returned path later goes to CopyLogFile, which returns null for a null path, so
            // a missing log file only means reports carry no log.
            string logFile = InitViewLogging(skuSettings);
            ApplicationConstants.Init(skuSettings);

            // Init error reporting right away, before everything else
            ErrorReporting.Init(
                skuSettings.ErrorReportingAppName,
                System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                ex => ViewLogger.Logger.LogException(ex),
                () => CopyLogFile(logFile));

            // Setup main window as white space
            var mainWindow = new MainWindow();
            mainWindow.Show();
            mainWindow.mainContent.Content = ConstructSplashScreen();

            // Let the window render its splash screen before asynchronously building up the rest
            Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
            {
                // Runs only once the dispatcher reaches ApplicationIdle, after pending render
                // work, so the window already exists and has drawn its first content.
                FullStartup(appLifetime, cmdOptions, mainWindow);
            }), DispatcherPriority.ApplicationIdle);
        }

        private static string InitViewLogging(AppSkuSettings skuSettings)
        {
            string file = null;

            try
            {
                ViewLogger.Init(ViewLogInitializer.Init(out file, skuSettings));
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred setting up the application log: " + ex.ToString());
                // The in-memory fallback keeps ViewLogger.Logger non-null, which the exception
                // callback handed to error reporting in Init relies on.
                ViewLogger.Init(new MemoryLogger());
            }

            return file;
        }

        /// <summary>
        /// Copies the log to a fresh temp file so a report can carry it while the original stays
        /// open for writing. Overwrite is needed because GetTempFileName has already created an
        /// empty file there. With no log file (the in-memory fallback) there is nothing to copy, so
        /// null is returned.
        /// </summary>
        private static string CopyLogFile(string logFile)
        {
            if (logFile == null)
                return null;
            string tempLogFile = System.IO.Path.GetTempFileName();
            System.IO.File.Copy(logFile, tempLogFile, true);
            return tempLogFile;
        }

        private static AppSkuSettings GetSkuSettings()
        {
            return AppSkuSettings.ICA2Settings();
        }

        private static FrameworkElement ConstructSplashScreen()
        {
            return null;
        }

        public static void FullStartup(CancellationToken appLifetime, CommandLineOptions cmdOptions, MainWindow mainWindow)
        {
            string projectName = XamlTranslate.TranslationManager.TranslateString("NewProjectName") + " {0}";
            // The window was shown in Init, so its native handle exists by now; before Show this
            // handle would be zero.
            var parent = new WindowInteropHelper(mainWindow).Handle;
            var model = new ApplicationModel(appLifetime, cmdOptions.ForceSoftwareRendering, parent, ViewLogger.Logger, projectName);

            model.ScreenState.ViewState.CurUILanguage.LatestValue(appLifetime, value =>
            {
                ErrorReporting.SetUILanguage(value);
                LocalizationControl.ChangeLanguageTo(value);
            });

            var cmdInterface = new AppCommands(model);
            var appQueries = new AppQueries(model);

            new ICA2Debug(new DebugConsoleModel(), cmdInterface, appQueries, model);
            new MainWindowController(appLifetime, mainWindow, model, cmdInterface, appQueries);

            model.LoadState(cmdOptions.FileToLoad);
        }
    }

    /// <summary>
    /// Each argument equal to "software" ignoring case sets software rendering; any other argument
    /// becomes FileToLoad, and a later one replaces an earlier one. For example, "a.proj SOFTWARE
    /// b.proj" gives software rendering with "b.proj", while no arguments leave false and null.
    /// </summary>
    public class CommandLineOptions
    {
        public CommandLineOptions(string[] args)
        {
            foreach (var arg in args)
            {
                if (arg.ToLower() == "software")
                {
                    ForceSoftwareRendering = true;
                }
                else
                {
                    FileToLoad = arg;
                }
            }
        }

        public bool ForceSoftwareRendering { get; private set; }
        public string FileToLoad { get; private set; }
    }
}
