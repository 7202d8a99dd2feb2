/*
 * Time-lapse capture. A `DispatcherTimer` captures one frame into the clip on each tick, at an
 * interval built from the entered value and the chosen unit. Start and Stop are enabled opposite
 * each other, following the timer's state. The timer stops on close and when the lifetime ends.
 */
namespace DraviDor.Controllers.Dialogs {
    using Model;
    using View3.Dialogs;
    using System;
    using System.Threading;
    using WpfHelpers;
    using System.Windows.Threading;
    using System.Windows.Controls;

    public static class TimelapseController {
        const TimeUnits DefaultTimeUnits = TimeUnits.Seconds;
        const double DefaultTimeValue = 30;

        public static void Build(CancellationToken lifetime, TimelapseView view, ApplicationModel appModel, AppCommands commands, Project project, Clip clip) {
            // Ticks run on the UI thread, so each capture happens there.
            var captureTimer = new DispatcherTimer();
            captureTimer.Tick += (_, __) => {
                commands.CaptureFrames(project, clip, 1);
            };
            // Ending the lifetime stops the timer, so captures do not continue after the dialog is
            // torn down.
            lifetime.Register(captureTimer.Stop);

            var timeValue = DefaultTimeValue;

            view.timeValue.Text = timeValue.ToString();
            view.timeUnits.SelectedIndex = 0;

            Action refreshButtons = () => {
                view.startButton.IsEnabled = !captureTimer.IsEnabled;
                view.stopButton.IsEnabled = captureTimer.IsEnabled;
            };
            refreshButtons();

            view.closeButton.WhenClicked(lifetime, () => {
                captureTimer.Stop();
                appModel.ScreenState.ShowDialog(ModalDialog.None);
            });

            // Text that does not parse, or is not positive, is ignored and keeps the last good
            // value. For example, "abc" or "0" leaves 30.
            BindingListener.WhenChanged<string>(lifetime, view.timeValue, TextBox.TextProperty, value => {
                double newTimeValue;

                if (double.TryParse(value, out newTimeValue) && newTimeValue > 0) {
                    timeValue = newTimeValue;
                }
            });

            view.startButton.WhenClicked(lifetime, () => {
                // The combo's item order is taken to match `TimeUnits`: index 0 is seconds, as
                // selected above. Any other value throws.
                var unit = (TimeUnits) view.timeUnits.SelectedIndex;

                switch (unit) {
                    case TimeUnits.Seconds:
                        // For example, 30 with minutes gives a 30-minute interval, and the first
                        // capture comes one interval after Start. A value changed while running
                        // takes effect only at the next Start.
                        captureTimer.Interval = TimeSpan.FromSeconds(timeValue);
                        break;
                    case TimeUnits.Minutes:
                        captureTimer.Interval = TimeSpan.FromMinutes(timeValue);
                        break;
                    default:
                        throw new InvalidOperationException("Unknown time unit: " + unit);
                }

                captureTimer.Start();
                refreshButtons();
            });

            view.stopButton.WhenClicked(lifetime, () => {
                captureTimer.Stop();
                refreshButtons();
            });
        }
    }
}
