/*
 * Builds the row view model for one imported audio clip: a name taken from the file name, a
 * formatted duration, an enabled flag and a play/stop toggle. If the file cannot be opened or
 * fails the readability check, the duration is dropped, which disables the row and shows "?:??".
 * Playback uses a RepeatablePlayer. Starting one row first calls StopAllPlayback, and every row
 * stops its player when a StopPlayback message arrives.
 */
using System.Reactive.Subjects;
using System.IO;
using DraviDor.ReactiveModelView;
using DraviDor.Model;
using System;
using System.Reactive.Linq;

namespace DraviDor.ViewModel
{
    public static class ImportedClipViewModelUtil
    {
        private static Tuple<int, int> ToMinsSeconds(TimeSpan timeSpan)
        {
            // Total seconds are rounded first so that minutes and seconds agree: 119.6 s rounds to
            // 120, which gives (2, 0) rather than one minute and 60 seconds.
            return new Tuple<int,int>(
                (int)(Math.Round(timeSpan.TotalSeconds) / 60),
                (int)(Math.Round(timeSpan.TotalSeconds) % 60));
        }

        private static string FormatTime(Tuple<int, int> minsSeconds)
        {
            // The 00 format pads seconds to two digits, so (2, 5) becomes "2:05".
            return String.Format("{0}:{1:00}", minsSeconds.Item1, minsSeconds.Item2);
        }

        public static string AudioDisplayName(ProjectResource source)
        {
            return Path.GetFileNameWithoutExtension(source.RelativePath);
        }

        public static string FormatDuration(TimeSpan? duration)
        {
            return duration.HasValue
                ? FormatTime(ToMinsSeconds(duration.Value))
                : "?:??";
        }

        public static FRPViewModel MakeImportedClipViewModel(AudioProjectResource source,
            Project project, ApplicationModel appModel)
        {
            var vm = new FRPViewModel(0, source);
            vm.RegisterOutput<string>("Name", Observable.Return(AudioDisplayName(source)));

            var duration = source.GetDuration();
            //Check if we can open the file
            try {
                // Any exception while opening or inspecting the file, or an unreadable result,
                // clears the duration.
                using (var sourceStream = source.OpenStream()) {
                    if (!AudioLib.AudioFileInspector.IsFileReadable(sourceStream, source.AbsolutePath)) {
                        duration = null;
                    }
                }
            } catch {
                duration = null;
            }
            // True only when a duration survived the check above.
            vm.RegisterConstant("IsEnabled", duration.HasValue);

            vm.RegisterOutput<string>("Time", Observable.Return(FormatDuration(duration)));

            //A Subject<bool> is used so that the play/stop button will stay
            //in sync with what's playing.
            var isPlaying = new Subject<bool>();
            vm.RegisterOutput<bool>("IsPlaying", isPlaying);
            // False is pushed only after the output is registered, because a plain Subject keeps
            // no value for later subscribers.
            isPlaying.OnNext(false);
            var isPlayingInput = vm.RegisterInput<bool>("IsPlaying");

            //Create player
            var player = new NewAudio.RepeatablePlayer(source);

            vm.AddToDisposeList(appModel.ScreenState.ViewModelMessaging.StopPlayback.Subscribe(a => {
                player.Stop();
            }));
            isPlayingInput.Subscribe(x => {
                if (x) {
                    //Start playback.
                    appModel.ScreenState.ViewModelMessaging.StopAllPlayback();
                    player.Play();
                } else {
                    //Stop playback.
                    player.Stop();
                }
            });
            // The player's own IsPlaying feeds the output, so the toggle follows what the player
            // reports, including stops caused by other rows.
            vm.AddToDisposeList(player.IsPlaying.Subscribe(isPlaying));

            return vm;
        }

    }
}
