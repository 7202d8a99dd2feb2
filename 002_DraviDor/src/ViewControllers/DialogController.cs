/*
 * Keeps the main content's modal host in step with the model's active dialog. For each (dialog,
 * argument) value that the screen state reports, it cancels the previous dialog's token and
 * creates a fresh one. It then places a newly built view into modalHost. GetContentForDialog maps
 * each dialog kind to a view, wired by a controller Build call that receives the new token, so
 * registrations tied to the old view end when the next dialog arrives. Returning null empties the
 * host, which happens for None, for unlisted kinds and when a builder's precondition fails.
 */
using DraviDor.Model;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using DraviDor.View3;
using DraviDor.View3.Dialogs;
using DraviDor.Controllers.Dialogs;
using System.Reflection;
using XamlTranslate;
using DraviDor.WpfHelpers;

namespace DraviDor.ViewControllers
{
    public class DialogController
    {
        public DialogController(CancellationToken lifetime, ApplicationModel appModel, MainWindowContent mainContent, AppCommands commands)
        {
            // Each dialog gets its own token, cancelled when the next dialog replaces it.
            var dialogLifetimeSrc = new CancellationTokenSource();
            // The lambda captures the variable, so the controller's end cancels the current dialog.
            lifetime.Register(() => dialogLifetimeSrc.Cancel());
            // The callback runs for each active-dialog value delivered while the controller's
            // lifetime lasts; Item1 is the dialog kind and Item2 its untyped argument.
            appModel.ScreenState.GetActiveDialog().LatestValue(lifetime,
                dialogValue =>
                {
                    // Cancelling before the swap releases everything registered on the previous
                    // dialog's token before its view is replaced.
                    dialogLifetimeSrc.Cancel();
                    // The captured variable now points at the new source, so the lifetime
                    // registration above cancels this dialog rather than a stale one.
                    dialogLifetimeSrc = new CancellationTokenSource();
                    var dialog = dialogValue.Item1;
                    var arg = dialogValue.Item2;
                    mainContent.modalHost.Content = GetContentForDialog(dialogLifetimeSrc.Token, dialog, arg, appModel, commands);
                });
        }

        /// <summary>
        /// Returns object because the host accepts any content; null clears the host.
        /// </summary>
        static object GetContentForDialog(CancellationToken lifetime, ModalDialog dialog, object arg, ApplicationModel appModel, AppCommands commands)
        {
            switch (dialog)
            {
                case ModalDialog.None:
                    return null;
                case ModalDialog.NotInTrial:
                    var notInTrial = new NotInTrialView();
                    NotInTrialController.Build(lifetime, notInTrial, appModel.ScreenState);
                    return notInTrial;
                case ModalDialog.About:
                    Version v = Assembly.GetExecutingAssembly().GetName().Version;
                    LorsaRix_Common_WPF.AboutWindow wnd = new LorsaRix_Common_WPF.AboutWindow(new LorsaRix_Common_WPF.AboutSettings()
                    {
                        CompanyName = "Contoso Labs",
                        ProgramName = "DraviDor",
                        Version = "DraviDor " + v.Major.ToString() + "." + v.Minor.ToString(),
                        SalesEmail = "info@contoso.example",
                        SalesPhone = "",
                        SupportEmail = "support@contoso.example",
                        WebSite = "http://contoso.example",
                        LicenseStatus = WpfApp1.LicenseManager.GetLicenseInfo()

                    });
                    // ShowDialog blocks until the window closes, so the following calls and the
                    // AboutView placed in the host happen only afterwards.
                    wnd.ShowDialog();
                    WpfApp1.LicenseManager.Register(null);
                    var about = new AboutView();
                    AboutController.Build(lifetime, about, appModel.ScreenState);
                    return about;
                case ModalDialog.Registration:
                    var registration = new RegistrationView();
                    RegistrationController.Build(lifetime, registration, appModel, commands);
                    return registration;
                case ModalDialog.CheckForUpdates:
                    var update = new CheckForUpdateView();
                    CheckForUpdateController.Build(lifetime, update, appModel.ScreenState);
                    return update;
                case ModalDialog.ProjectSettings:
                    return BuildProjectSettingsView(lifetime, appModel, commands);
                case ModalDialog.Timelapse:
                    return BuildTimelapseView(lifetime, appModel, commands);
                case ModalDialog.Export:
                    // A non-null argument of another type throws InvalidCastException here; a null
                    // argument passes through as a null project.
                    return BuildExportView(lifetime, (Project)arg, appModel, commands);
                case ModalDialog.Import:
                    var import = new ImportView();
                    // The argument must be a string or null here, or the cast throws.
                    ImportController.Build(lifetime, import, (string)arg, appModel, commands);
                    return import;
                case ModalDialog.Share:
                    return BuildShareView(lifetime, arg, appModel.ScreenState);

                case ModalDialog.SaveFail:
                    var saveFail = new SaveFailView();
                    SaveFailController.Build(lifetime, saveFail, appModel.AutosaveController);
                    return saveFail;
                case ModalDialog.ProjectOpenFail:
                    var projectOpenFail = new ProjectOpenFailView();
                    // The translated message comes first, then the failure text on a new line.
                    string fail = (string)arg;
                    projectOpenFail.messageArea.Text = TranslationManager.TranslateString("ProjectOpenFail") + "\n" + fail;
                    // Closing sets the active dialog to None; this controller receives that value
                    // and clears the host.
                    projectOpenFail.closeButton.WhenClicked(lifetime, () => { appModel.ScreenState.ShowDialog(ModalDialog.None, null); });
                    return projectOpenFail;
                case ModalDialog.UserSettings:
                    var settings = new View3.Dialogs.UserSettings();
                    UserSettingsController.Build(lifetime, settings, appModel.ScreenState, commands);
                    return settings;
            }
            // Reached for enum values with no case above, which leaves the host empty.
            return null;
        }

        /// <summary>
        /// Returns null when no project is open, so the settings dialog shows nothing rather than
        /// failing.
        /// </summary>
        static object BuildProjectSettingsView(CancellationToken lifetime, ApplicationModel appModel, AppCommands commands)
        {
            if (appModel.ScreenState.CurrentProject != null)
            {
                var project = appModel.ScreenState.CurrentProject;
                var projectSettings = new ProjectSettingsView();
                ProjectSettingsController.Build(lifetime, projectSettings, appModel, commands, project);
                return projectSettings;
            }
            return null;
        }


        static object BuildTimelapseView(CancellationToken lifetime, ApplicationModel appModel, AppCommands appCommands)
        {
            // The dialog is only built on the clip-editing screen; on any other screen the host is
            // cleared.
            if (appModel.ScreenState.ScreenType.Current != AppScreenType.EditClip)
                return null;

            var view = new TimelapseView();
            TimelapseController.Build(lifetime, view, appModel, appCommands, appModel.ScreenState.CurrentProject, appModel.ScreenState.CurrentClip);
            return view;
        }

        static object BuildExportView(CancellationToken lifetime, Project project, ApplicationModel appModel, AppCommands appCommands)
        {
            // An empty border with zero thickness is handed to ExportController as the container
            // it fills.
            var borderView = new Border();
            borderView.BorderThickness = new Thickness(0);
            ExportController.Build(lifetime, borderView, project, appModel, appCommands);
            return borderView;
        }

        static object BuildShareView(CancellationToken lifetime, object shareProgressFuture, ScreenState screenState)
        {
            // The type test turns a null or wrong-typed argument into empty content instead of a
            // cast exception.
            if (shareProgressFuture is ShareProgressFuture)
            {
                var view = new ShareView();
                ShareController.Build(lifetime, view, (ShareProgressFuture)shareProgressFuture, screenState);
                return view;
            }
            return null;
        }
    }
}
