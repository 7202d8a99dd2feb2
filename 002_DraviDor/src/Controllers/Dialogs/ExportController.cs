/*
 * Runs the export dialog as a sequence of views swapped into one container: setup first, then
 * progress, then a completion view. The output type chosen in setup decides the path: a single
 * video file through a save dialog, or separate clips through a folder picker, and either path
 * passes the chosen size and format on to the progress controller. Cancel on setup or progress and
 * close on completion all dismiss the dialog through the screen state. Closing a file or folder
 * picker without confirming leaves the setup view in place.
 */
namespace DraviDor.Controllers.Dialogs
{
    using System;
    using System.Threading;
    using System.Windows.Controls;
    using System.Windows.Forms;
    using DraviDor.Model;
    using DraviDor.View3;
    using DraviDor.View3.Dialogs;
    using DraviDor.WpfHelpers;

    using XamlTranslate;

    public static class ExportController
    {
        public static void Build(
            CancellationToken lifetime,
            Border viewContainer,
            Project project,
            ApplicationModel model,
            AppCommands commands)
        {
            // Shared by the progress and completion views so both dismiss the dialog the same way.
            Action close = () =>
            {
                model.ScreenState.ShowDialog(ModalDialog.None, null);
            };

            var setupView = new ExportSetup();
            // Each step replaces the container's single child, so only one of the three views is
            // shown at a time.
            viewContainer.Child = setupView;

            ExportSetupController.BuildSetup(lifetime, setupView, project, () =>
            {
                model.ScreenState.ShowDialog(ModalDialog.None, null);
            }, 
                (int type, SizeViewModel size, VideoTypeViewModel format) =>
                {
                    // Type is the setup list's selected index: 0 is the first entry, a single
                    // video, and 1 is the second, separate clips, matching the order in which the
                    // setup controller adds them.
                    switch (type)
                    {
                        case 0:
                            PickExportFile(
                                project.ProjectName,
                                format.VideoType,
                                (string filePath) =>
                                {
                                    var progressView = new ExportProgress();
                                    viewContainer.Child = progressView;
                                    ExportProgressController.ExportAsProject(
                                        lifetime,
                                        progressView,
                                        filePath,
                                        size.Width,
                                        size.Height,
                                        format.VideoType,
                                        model,
                                        commands,
                                        project,
                                        close, 
                                        () =>
                                            {
                                                var completeView = new ExportComplete();
                                                viewContainer.Child = completeView;
                                                // The completion view gets the path the user chose,
                                                // so its open-folder and play buttons act on that
                                                // file.
                                                ExportCompleteController(lifetime, completeView, filePath, close);
                                            });
                                });
                            break;
                        case 1:
                            PickExportFolder(folder =>
                            {
                                var progressView = new ExportProgress();
                                viewContainer.Child = progressView;
                                ExportProgressController.ExportAsClips(
                                    lifetime,
                                    progressView,
                                    folder,
                                    size.Width,
                                    size.Height,
                                    format.VideoType,
                                    model,
                                    commands,
                                    project,
                                    close,
                                    (String firstVideoFile) =>
                                    {
                                        var completeView = new ExportComplete();
                                        viewContainer.Child = completeView;
                                        // For clips, the completion view works on the first video
                                        // file the clips exporter reports, not on the folder.
                                        ExportCompleteController(lifetime, completeView, firstVideoFile, close);
                                    });
                            });
                            break;
                        default:
                            throw new ApplicationException("Unrecognized export type " + type);
                    }
                });
        }

        /// <summary>
        /// Wires the three completion buttons; opening the folder runs Explorer with /select, so
        /// the window opens with the file highlighted.
        /// </summary>
        private static void ExportCompleteController(CancellationToken lifetime, ExportComplete view, string filename, Action close)
        {
            view.closeButton.WhenClicked(lifetime, close);
            view.openFolderButton.WhenClicked(lifetime, () => System.Diagnostics.Process.Start("explorer.exe", "/select," + filename));
            // Starts the file itself, so it opens in whatever program the system has registered
            // for its type.
            view.playVideoButton.WhenClicked(lifetime, () => System.Diagnostics.Process.Start(filename));
        }

        private static void PickExportFile(
            string projectName,
            ExportVideoFormat format,
            Action<string> fileSelected)
        {
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                FileName = projectName,
            };

            // Only the two formats offered by the setup view are mapped; each sets the default
            // extension and a one-entry filter of translated text and its pattern, and any other
            // value throws.
            switch (format)
            {
                case ExportVideoFormat.Asf:
                    dialog.DefaultExt = ".wmv";
                    dialog.Filter = TranslationManager.TranslateString("ExportWmvDescription") + "|*.wmv";
                    break;
                case ExportVideoFormat.UncompressedAvi:
                    dialog.DefaultExt = ".avi";
                    dialog.Filter = TranslationManager.TranslateString("ExportAviSaveDialog") + "|*.avi";
                    break;
                default:
                    throw new ApplicationException("Unrecognized export format " + format);
            }

            // ShowDialog returns false or null when the dialog is closed without saving, and then
            // no export starts.
            if (dialog.ShowDialog() == true)
            {
                fileSelected(dialog.FileName);
            }
        }

        private static void PickExportFolder(Action<string> folderSelected)
        {
            var folderBrowser = new FolderBrowserDialog();
            // The picker opens in the user's documents folder, and the callback runs only on OK.
            folderBrowser.SelectedPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            if (folderBrowser.ShowDialog() == DialogResult.OK)
            {
                folderSelected(folderBrowser.SelectedPath);
            }
        }
    }
}
