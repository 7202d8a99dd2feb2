using System;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace DraviDor.Errors
{
    /// <summary>
    /// Catches exceptions nothing else handled, on any thread of the AppDomain and on the UI
    /// dispatcher. Each is logged through the callback and reported in a message box with the
    /// exception text and the path of a copy of the log file. After that report the program ends.
    /// </summary>
    public static class ErrorReporting
    {
        private static string applicationName;
        private static string applicationVersion;
        private static Action<Exception> logExceptionCallback;
        private static Func<string> logFileCopyCallback;
        private static CultureInfo uiLanguage;

        /// <summary>
        /// Call once, on the UI thread: the dispatcher handler goes on that thread's dispatcher.
        /// </summary>
        public static void Init(string appName, string appVersion, Action<Exception> logException, Func<string> getLogFileCopy)
        {
            applicationName = appName;
            applicationVersion = appVersion;
            logExceptionCallback = logException;
            logFileCopyCallback = getLogFileCopy;

            AppDomain.CurrentDomain.UnhandledException += OnAppDomainUnhandledException;
            Dispatcher.CurrentDispatcher.UnhandledException += OnDispatcherUnhandledException;
        }

        /// <summary>
        /// The culture the report is shown in.
        /// </summary>
        public static void SetUILanguage(CultureInfo culture)
        {
            uiLanguage = culture;
        }

        private static void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Report(e.Exception);

            // The report has been shown, so the exception goes no further; the program is closed
            // the normal way, which runs its shutdown handlers.
            e.Handled = true;
            if (Application.Current != null)
            {
                Application.Current.Shutdown(1);
            }
        }

        private static void OnAppDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // The runtime ends the process after this handler returns.
            var exception = e.ExceptionObject as Exception
                ?? new Exception("Unhandled non-exception object: " + Convert.ToString(e.ExceptionObject));
            Report(exception);
        }

        private static void Report(Exception exception)
        {
            try
            {
                if (logExceptionCallback != null)
                {
                    logExceptionCallback(exception);
                }
            }
            catch (Exception)
            {
                // The log itself may be what failed; the report is still shown.
            }

            string logCopy = null;
            string logCopyError = null;
            try
            {
                if (logFileCopyCallback != null)
                {
                    logCopy = logFileCopyCallback();
                }
            }
            catch (Exception copyException)
            {
                logCopyError = copyException.Message;
            }

            CultureInfo previousUICulture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                if (uiLanguage != null)
                {
                    Thread.CurrentThread.CurrentUICulture = uiLanguage;
                }
                MessageBox.Show(
                    BuildReportText(applicationName, applicationVersion, exception, logCopy, logCopyError, uiLanguage),
                    (applicationName ?? "Application") + " error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
            catch (Exception)
            {
                // Nowhere left to report to.
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = previousUICulture;
            }
        }

        private static string BuildReportText(string appName, string appVersion, Exception exception, string logCopy, string logCopyError, CultureInfo culture)
        {
            var text = new StringBuilder();
            text.AppendLine(string.Format(culture ?? CultureInfo.CurrentCulture,
                "{0} {1} has stopped because of an unexpected error ({2:G}).",
                appName, appVersion, DateTime.Now));
            text.AppendLine();
            text.AppendLine(exception.ToString());
            text.AppendLine();
            if (logCopy != null)
            {
                text.AppendLine("A copy of the log was saved to:");
                text.AppendLine(logCopy);
            }
            else if (logCopyError != null)
            {
                text.AppendLine("The log could not be copied: " + logCopyError);
            }
            return text.ToString();
        }
    }
}
