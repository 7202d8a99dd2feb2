/*
 * Shows a checking message while an update check runs, then replaces it with one of three
 * translated messages chosen by the result; the download button appears only when an update is
 * available, and it opens the result's download URL.
 */
namespace DraviDor.Controllers.Dialogs
{
    using System.Diagnostics;
    using System.Threading;
    using System.Windows;
    using DraviDor.Model;
    using DraviDor.View3.Dialogs;
    using DraviDor.WpfHelpers;
    using XamlTranslate;

    public static class CheckForUpdateController
    {
        public static void Build(CancellationToken lifetime, CheckForUpdateView view, ScreenState screenState)
        {
            view.message.Text = TranslationManager.TranslateString("UpdatesChecking");
            // Hidden rather than collapsed, so the button keeps its place in the layout until the
            // check reports an update.
            view.downloadButton.Visibility = Visibility.Hidden;

            UpdateChecker.Check(result =>
            {
                // Error and update-available are tested first, and any other status shows the
                // message for already having the latest version.
                if (result.Status == UpdateStatus.Error)
                {
                    view.message.Text = TranslationManager.TranslateString("UpdatesError");
                }
                else if (result.Status == UpdateStatus.UpdateAvailable)
                {
                    view.downloadButton.Visibility = Visibility.Visible;
                    view.downloadButton.WhenClicked(lifetime, () =>
                    {
                        Process.Start(result.DownloadUrl);
                    });

                    view.message.Text = TranslationManager.TranslateString("UpdatesAvailable");
                }
                else
                {
                    view.message.Text = TranslationManager.TranslateString("UpdatesHaveLatest");
                }
            });

            view.closeButton.WhenClicked(lifetime, () =>
            {
                screenState.ShowDialog(ModalDialog.None, null);
            });
        }
    }
}
