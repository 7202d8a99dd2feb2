/*
 * Builds the registration dialog. It shows the trial or registration status and enables Register
 * only for a key that parses and validates against one of the SKU's key GUIDs. Registering runs an
 * external program with elevation, passing the key and a temporary log file. When that process
 * exits, the log is read on the UI thread, the result is shown, and on success the key is stored
 * so the registration state changes. While the trial has expired, the dialog cannot be closed.
 */
namespace DraviDor.Controllers.Dialogs {
    using Model;
    using View3.Dialogs;
    using System;
    using System.Threading;
    using WpfHelpers;
    using System.Diagnostics;
    using System.IO;
    using DraviDor.Utility;
    using System.Linq;
    using System.ComponentModel;
    using System.Windows.Controls;
    using XamlTranslate;

    public static class RegistrationController {
        public static void Build(CancellationToken lifetime, RegistrationView view, ApplicationModel model, AppCommands commands) {
            // The status text is chosen once, when the dialog is built. A later registration shows
            // its result in the message area instead.
            var registrationState = GetRegistrationState(model.RegistrationConfig);

            switch (registrationState) {
                case RegistrationState.InTrial:
                    // The days left fill the placeholder in the translated "in trial" text, which
                    // follows the application title.
                    var trialTimeText = RegistrationStatus.TrialDaysLeft(model.RegistrationConfig);

                    view.trialTimeText.Text = string.Format(
                        ApplicationConstants.SkuSettings.ApplicationTitle + " " + TranslationManager.TranslateString("RegistrationInTrial"),
                        trialTimeText
                    );
                    view.trialExplanation.Text = TranslationManager.TranslateString("RegistrationTrialExplanation");
                    break;
                case RegistrationState.TrialExpired:
                    view.trialTimeText.Text = TranslationManager.TranslateString("RegistrationTrialExpired");
                    break;
                default:
                    view.trialTimeText.Text = TranslationManager.TranslateString("RegistrationAlreadyRegistered");
                    break;
            }

            // With an expired trial, the only way out is OK after a successful registration.
            view.registrationCloseButton.IsEnabled = registrationState != RegistrationState.TrialExpired;

            view.registrationCloseButton.WhenClicked(lifetime, () => {
                model.ScreenState.ShowDialog(ModalDialog.None);
            });

            view.messageOkButton.WhenClicked(lifetime, () => {
                // The state is checked again here, since a successful registration stores the new
                // key.
                if (GetRegistrationState(model.RegistrationConfig) == RegistrationState.Registered) {
                    // If the product is licensed, close dialog on OK
                    model.ScreenState.ShowDialog(ModalDialog.None);
                }
                else {
                    // Otherwise return to the registration screen
                    view.promptArea.Visibility = System.Windows.Visibility.Visible;
                    view.messageArea.Visibility = System.Windows.Visibility.Collapsed;
                }
            });

            view.registerButton.WhenClicked(lifetime, () => {
                RegisterProduct(view, model);
            });


            // The key is checked on every text change. A key that does not parse, or matches none
            // of the SKU GUIDs, keeps Register disabled.
            BindingListener.TrackValue<string>(lifetime, view.keyText, TextBox.TextProperty, (keyText) => {
                ProductKey key;

                if (!ProductKey.TryParse(keyText, out key)) {
                    view.registerButton.IsEnabled = false;
                    return;
                }

                view.registerButton.IsEnabled =
                    ApplicationConstants.SkuSettings.RegistrationKeyGuids.Any(x => key.IsValid(x));
            });

            // The report button appears only after a failure. Clicking it only changes its own
            // label and disables it.
            view.reportErrorButton.Visibility = System.Windows.Visibility.Hidden;
            view.reportErrorButton.Content = TranslationManager.TranslateString("RegistrationReportError");
            view.reportErrorButton.WhenClicked(lifetime, () => {
                view.reportErrorButton.IsEnabled = false;
                view.reportErrorButton.Content = TranslationManager.TranslateString("RegistrationReportSent");
            });
        }

        static RegistrationState GetRegistrationState(RegistrationAppConfig regConfig) {
            var productKey = regConfig.CurrentProductKey.Current;
            return RegistrationStatus.GetState(regConfig, productKey);
        }

        static void RegisterProduct(RegistrationView view, ApplicationModel appModel) {
            var registrationProc = new Process();
            // Creates an empty temp file whose path is passed to the process, which writes its log
            // there.
            var logFile = Path.GetTempFileName();
            // Quotes and backslashes are removed so the key cannot end its quoted argument early.
            var key = view.keyText.Text.Replace("\"", string.Empty).Replace("\\", string.Empty);
            // Captured on the UI thread, where this runs from a button click, because `Exited` can
            // be raised on another thread.
            var dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

            registrationProc.StartInfo.FileName = ApplicationConstants.RegisterProductExe;
            registrationProc.StartInfo.Arguments =
                "\"" + ApplicationConstants.SkuSettings.LocalRegistrationFile + "\" \"" +
                key + "\" \"" +
                logFile + "\"";
            // With `UseShellExecute`, the `runas` verb asks for elevation. Refusing it surfaces as
            // the `Win32Exception` caught below.
            registrationProc.StartInfo.Verb = "runas";
            registrationProc.StartInfo.UseShellExecute = true;
            registrationProc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

            // Without this, `Exited` is not raised.
            registrationProc.EnableRaisingEvents = true;
            registrationProc.Exited += (a, b) => {
                // Delegate to the UI thread
                dispatcher.Invoke(new Action(() => {
                    var logReader = new StreamReader(logFile);
                    var log = logReader.ReadToEnd();
                    logReader.Close();

                    // Exit code 0 counts as success; any other code shows the error view with the
                    // log.
                    ShowResult(registrationProc.ExitCode == 0, log, view, appModel);
                }), System.Windows.Threading.DispatcherPriority.Render);
            };

            try {
                registrationProc.Start();
            }
            catch (Win32Exception e) {
                ShowResult(false, TranslationManager.TranslateString("RegistrationPermissionError") + "\n" + e.ToString(), view, appModel);
            }
        }

        /// <summary>
        /// Logs the result and shows the message area in place of the prompt. On success it also
        /// stores the key, which makes `GetRegistrationState` report registered for the OK button.
        /// </summary>
        static void ShowResult(
            bool success, string logText,
            RegistrationView view, ApplicationModel model
        ) {
            if (success) {
                ViewLogger.Logger.LogInfo(logText);
                view.messageText.Text = TranslationManager.TranslateString("RegistrationSuccess");

                ProductKey key;

                // The key is parsed from the text box as typed, not from the stripped copy passed
                // to the process.
                if (ProductKey.TryParse(view.keyText.Text, out key)) {
                    model.RegistrationConfig.CurrentProductKey.Current = key;
                }
            }
            else {
                ViewLogger.Logger.LogError("Error registering product: " + logText);

                view.reportErrorButton.Visibility = System.Windows.Visibility.Visible;
                view.messageText.Text = TranslationManager.TranslateString("RegistrationError");
            }

            view.promptArea.Visibility = System.Windows.Visibility.Collapsed;
            view.messageArea.Visibility = System.Windows.Visibility.Visible;
        }
    }
}
