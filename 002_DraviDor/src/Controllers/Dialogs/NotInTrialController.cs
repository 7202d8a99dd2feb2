/*
 * Shows a dialog whose translated body text has its format placeholder filled with 1000, and whose
 * close button dismisses it through the screen state.
 */
namespace DraviDor.Controllers.Dialogs
{
    using System.Threading;
    using DraviDor.Model;
    using DraviDor.View3.Dialogs;
    using DraviDor.WpfHelpers;
    using XamlTranslate;

    public static class NotInTrialController
    {
        public static void Build(
            CancellationToken lifetime,
            NotInTrialView view,
            ScreenState screenState)
        {
            var body = TranslationManager.TranslateString("NotInTrialBody");
            // string.Format throws if the translated text uses a placeholder beyond {0}.
            view.bodyBlock.Text = string.Format(body, 1000);
            
            view.closeButton.WhenClicked(lifetime, () =>
            {
                screenState.ShowDialog(ModalDialog.None, null);
            });
        }
    }
}
