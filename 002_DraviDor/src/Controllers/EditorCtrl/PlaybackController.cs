using System;
using System.Threading;
using DraviDor.Model;
using DraviDor.Playback;
using DraviDor.View;
using DraviDor.WpfHelpers;

namespace DraviDor.Controllers.EditorCtrl
{
    /// <summary>
    /// Plays the clip in the editor. The play button plays from the thumb to the end (from the
    /// start when the thumb is on the last frame), the review button plays the last few frames.
    /// Frames are drawn over the main content, the thumb follows and the clip's audio plays
    /// along. The end, the play button, a tab change or any other player starting stops it, and
    /// the thumb goes back where it was.
    /// </summary>
    public static class PlaybackController
    {
        public static void Build(CancellationToken lifetime, ClipView view, Project project, Clip clip, ApplicationModel appModel)
        {
            var display = new PlaybackViewController(lifetime, view);
            project.AspectRatio.LatestValue(lifetime, ratio => display.UpdateAspectRatio(ratio.AsSize()));

            // Cancelled to stop the running session; null while nothing plays.
            CancellationTokenSource session = null;

            Action stop = () =>
            {
                if (session == null)
                    return;
                var ending = session;
                session = null;
                ending.Cancel();
            };

            Action<TimeSpan, TimeSpan> play = (start, end) =>
            {
                // Stops every other player first, such as an audio library preview.
                appModel.ScreenState.ViewModelMessaging.StopAllPlayback();

                var thumbBefore = clip.ThumbPosition.Current;
                session = new CancellationTokenSource();
                var token = session.Token;
                var audio = AudioPlayback.PlayClipAudio(clip, start, project);
                appModel.LiveFeedModel.SetIsPlaying(true);
                view.PlayChecked.Set(true);

                Action<TimeSpan> showFrame = position =>
                {
                    if (token.IsCancellationRequested)
                        return;
                    clip.ThumbPosition.Current = position;
                    appModel.MediaRendering.RenderController.RenderClipFrame(display.BeginRender(), project, clip, clip.GetFrameIndex(position), false);
                    display.EndRender();
                };

                token.Register(() =>
                {
                    audio.Dispose();
                    appModel.LiveFeedModel.SetIsPlaying(false);
                    display.Clear();
                    view.PlayChecked.Set(false);
                    clip.ThumbPosition.Current = thumbBefore;
                });

                showFrame(start);
                new PlaybackSession(token, (end - start).Ticks, clip.DurationOfFrames(1).Ticks,
                    ticks => showFrame(start + TimeSpan.FromTicks(ticks)),
                    stop);
            };

            lifetime.Register(view.PlayChecked.OnUserChange(() =>
            {
                if (view.playButton.IsChecked == true)
                {
                    var start = clip.ThumbPosition.Current;
                    if (start >= clip.Duration() - clip.DurationOfFrames(1))
                        start = TimeSpan.Zero;
                    play(start, clip.Duration());
                }
                else
                    stop();
            }).Dispose);

            view.reviewButton.WhenClicked(lifetime, () =>
            {
                // The last captured frames: the end of the stop-motion track, where capture adds.
                var end = clip.GetDurationOfStopMotion();
                var start = end - clip.DurationOfFrames(ApplicationConstants.FramesToReview);
                play(start < TimeSpan.Zero ? TimeSpan.Zero : start, end);
            });

            appModel.ScreenState.ViewModelMessaging.StopPlayback.Subscribe(a => stop(), lifetime);
            lifetime.Register(stop);
        }
    }
}
