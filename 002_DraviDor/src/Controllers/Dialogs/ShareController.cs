/*
 * Shows the progress of a share operation. The dialog starts in its progress state and listens to
 * `PropertyChanged` on the progress future until the lifetime ends. A progress change moves the
 * bar. Completion swaps in the completion text and the close button, and replaces that text with
 * the error message when there is one.
 */
namespace DraviDor.Controllers.Dialogs {
    using Model;
    using View3.Dialogs;
    using System;
    using System.Threading;
    using WpfHelpers;
    using System.Windows;

    public static class ShareController {
        public static void Build(CancellationToken lifetime, ShareView view, ShareProgressFuture progress, ScreenState screenState) {
            view.progressText.Visibility = Visibility.Visible;
            view.completeText.Visibility = Visibility.Hidden;
            view.closeButton.Visibility = Visibility.Hidden;

            view.closeButton.WhenClicked(lifetime, () => {
                screenState.ShowDialog(ModalDialog.None);
            });

            EventObserver.Listen<System.ComponentModel.PropertyChangedEventHandler, System.ComponentModel.PropertyChangedEventArgs>(
                lifetime,
                h => progress.PropertyChanged += h,
                h => progress.PropertyChanged -= h,
                args => {
                    // Both the property name and the `Completed` value are checked, so a
                    // notification that leaves it false changes nothing.
                    if (args.PropertyName == "Completed" && progress.Completed) {
                        view.progressText.Visibility = Visibility.Hidden;
                        view.completeText.Visibility = Visibility.Visible;
                        view.closeButton.Visibility = Visibility.Visible;
                        if (progress.Error != null)
                            view.completeText.Text = progress.Error.Message;
                    }

                    if (args.PropertyName == "Progress") {
                        view.progressBar.Value = progress.Progress;
                    }
                }
            );
        }
    }
}
