namespace DraviDor.Controllers.Dialogs {
    using Model;
    using View3.Dialogs;
    using System.Threading;
    using WpfHelpers;
    using XamlTranslate;

    public static class SaveFailController {
        /// <summary>
        /// Closing this notice shuts down the whole application, not just the dialog.
        /// </summary>
        public static void Build(CancellationToken lifetime, SaveFailView view, AutosaveController autoSave) {
            view.closeButton.WhenClicked(lifetime, () => {
                System.Windows.Application.Current.Shutdown();
            });

            // Both texts are rewritten on every new value, so they show the latest count and
            // error.
            autoSave.NumberOfSaveFails.LatestValue(lifetime, value => {
                var text = string.Format(TranslationManager.TranslateString("SaveErrorAttempts"), value);
                view.attemptsText.Text = text;
            });

            autoSave.CurrentSaveError.LatestValue(lifetime, value => {
                var text = TranslationManager.TranslateString("SaveErrorLastError") + ": " + value;
                view.lastErrorText.Text = text;
            });
        }
    }
}
