/*
 * Fills the about dialog's text from the entry assembly's version and from translated strings, and
 * wires its close button to dismiss the dialog through the screen state.
 */
namespace DraviDor.Controllers.Dialogs
{
    using System.Reflection;
    using System.Threading;
    using DraviDor.Model;
    using DraviDor.View3.Dialogs;
    using DraviDor.WpfHelpers;
    using XamlTranslate;

    public static class AboutController
    {
        public static void Build(CancellationToken lifetime, AboutView view, ScreenState screenState)
        {
            var version = Assembly.GetEntryAssembly().GetName().Version;
            view.versionString.Text = string.Format("{0}.{1}", version.Major, version.Minor);
            view.buildString.Text = string.Format("{0}", version.Revision);

            view.titleBlock.Text = TranslationManager.TranslateString("MenuAbout") + " " + ApplicationConstants.SkuSettings.ApplicationTitle;
            view.creditsBlock.Text = TranslationManager.TranslateString("AboutCredits") + "  Contoso Studios";

            view.closeButton.WhenClicked(lifetime, () =>
            {
                screenState.ShowDialog(ModalDialog.None, null);
            });
        }
    }
}
