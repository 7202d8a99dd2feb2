/*
 * Starts a single-video or clips export and drives the progress view from it. Both methods create
 * their own cancellation source and hand its token to the exporter along with a progress callback
 * and the completion action. They then wire the cancel button to cancel that token and report back
 * through cancelled.
 */
namespace DraviDor.Controllers.Dialogs
{
    using System;
    using System.Threading;

    using DraviDor.Model;
    using DraviDor.NewExporting;
    using DraviDor.View3.Dialogs;
    using DraviDor.WpfHelpers;

    public static class ExportProgressController
    {
        public static void ExportAsProject(
            CancellationToken lifetime,
            ExportProgress view,
            string filePath,
            int width,
            int height,
            ExportVideoFormat videoType,
            ApplicationModel model,
            AppCommands commands,
            Project project,
            Action cancelled,
            Action complete)
        {
            var exportCancellationSrc = new CancellationTokenSource();

            // The exporter is started before the cancel button is wired; progress values go
            // straight into the view's progress bar, and complete is passed on unchanged, so what
            // follows completion is up to the caller.
            new SingleVideoExporter(model).ExportProject(
                exportCancellationSrc.Token,
                project,
                filePath,
                width,
                height,
                videoType,
                x =>
                {
                    view.progress.Value = x;
                }, complete);

            view.cancelButton.WhenClicked(lifetime,
                () =>
                {
                    exportCancellationSrc.Cancel();
                    cancelled();
                });
        }

        public static void ExportAsClips(
            CancellationToken lifetime,
            ExportProgress view,
            string folderPath,
            int width,
            int height,
            ExportVideoFormat videoType,
            ApplicationModel appModel,
            AppCommands commands, 
            Project project,
            Action cancelled,
            Action<String> complete)
        {
            var exportCancellationSrc = new CancellationTokenSource();

            new ClipsExporter(appModel).ExportClips(
                exportCancellationSrc.Token,
                project,
                folderPath,
                width,
                height,
                videoType,
                x =>
                {
                    view.progress.Value = x;
                }, complete);

            view.cancelButton.WhenClicked(lifetime,
                () =>
                {
                    // Cancelling stops the export through its own token, while the lifetime token
                    // only governs the button subscription.
                    exportCancellationSrc.Cancel();
                    cancelled();
                });
        }
    }
}
