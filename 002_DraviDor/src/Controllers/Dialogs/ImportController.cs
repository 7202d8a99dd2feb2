using System.Windows.Threading;

namespace DraviDor.Controllers.Dialogs
{
    using System.IO;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using DraviDor.Model;
    using DraviDor.View3.Dialogs;
    using DraviDor.WpfHelpers;
    using DraviDor.DocumentEnumeration;

    public static class ImportController
    {
        public static void Build(
            CancellationToken lifetime, 
            ImportView view, 
            string filename, 
            ApplicationModel appModel,
            AppCommands commands)
        {
            // The default name is the file name without its extension, so Walk.ksica gives "Walk".
            var defaultName = Path.GetFileNameWithoutExtension(
                Path.GetFileName(
                    Path.ChangeExtension(
                        filename, 
                        ".dravidor")));

            view.nameBox.Text = defaultName;
            view.page2Container.Visibility = Visibility.Hidden;

            view.okButton.WhenClicked(lifetime, () =>
            {
                // The library folder is the typed name plus .dravidor. The name check below runs on
                // the typed name without it.
                var documentFolderName = view.nameBox.Text + ".dravidor";

                view.page1Container.Visibility = Visibility.Hidden;
                view.page2Container.Visibility = Visibility.Visible;

                // Shows the second page, then queues the import at Render priority so the page can
                // be drawn before the import runs on this thread. The dialog closes once the import
                // is done.
                Dispatcher.CurrentDispatcher.BeginInvoke(new System.Action(() =>
                {
                    appModel.Library.ImportProject(filename, documentFolderName);
                    appModel.ScreenState.ShowDialog(ModalDialog.None, null);
                }), DispatcherPriority.Render);
            });

            view.cancelButton.WhenClicked(lifetime, () =>
            {
                appModel.ScreenState.ShowDialog(ModalDialog.None, null);
            });

            // OK is enabled only for a valid, unused name. Each of the other two statuses shows
            // its own label.
            BindingListener.TrackValue(lifetime, view.nameBox, TextBox.TextProperty, (string value) =>
            {
                var status = appModel.Library.IsDocumentNameValidAndUnused(value);
                view.okButton.IsEnabled = status == FolderNameStatus.ValidAndUnused;
                view.invalidLabel.Visibility = status == FolderNameStatus.Invalid ? 
                    Visibility.Visible : 
                    Visibility.Hidden;
                view.nameUsedLabel.Visibility = status == FolderNameStatus.Used ?
                    Visibility.Visible :
                    Visibility.Hidden;
            });
        }
    }
}
