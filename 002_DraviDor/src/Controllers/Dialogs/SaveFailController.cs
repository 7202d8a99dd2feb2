/*
 * Fills the save-failure dialog from the autosave state. The failed-attempt count and the last
 * error text update as they change, and the close button shuts down the application.
 */
namespace DraviDor.Controllers.Dialogs {
    using Model;
    using View3.Dialogs;
    using System.Threading;
    using WpfHelpers;
    using XamlTranslate;

    public static class SaveFailController {
        public static void Build(CancellationToken lifetime, SaveFailView view, AutosaveController autoSave) {
            view.closeButton.WhenClicked(lifetime, () => {
                System.Windows.Application.Current.Shutdown();
            });

            autoSave.NumberOfSaveFails.LatestValue(lifetime, value => {
                view.attemptsText.Text = string.Format(TranslationManager.TranslateString("SaveErrorAttempts"), value);
            });

            autoSave.CurrentSaveError.LatestValue(lifetime, value => {
                view.lastErrorText.Text = TranslationManager.TranslateString("SaveErrorLastError") + ": " + value;
            });
        }
    }
}
