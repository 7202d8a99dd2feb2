/*
 * Draws the current live camera frame onto a target bitmap, composited with the clip's stop-motion
 * frames by the render controller. It borrows the frame from the live buffer for the whole render.
 * It reports false when no frame has been captured yet.
 */
using DraviDor.Model;
using DraviDor.Rendering;
using System.Drawing;

namespace DraviDor.CaptureNew
{
    public static class LiveFrameRenderer
    {
        public static bool RenderLiveFrame(Bitmap target, ApplicationModel appModel, Project project, Clip clip, AppQueries queries, ViewState viewState)
        {
            bool didRender = false;

            appModel.LiveFeedModel.LiveFrameBuffer.WithLatest(sample =>
            {
                if (sample != null)
                {
                    Render(target, sample, clip, project, appModel, queries, viewState);
                    didRender = true;
                }
            });

            return didRender;
        }

        private static void Render(Bitmap target, Bitmap sample, Clip clip, Project project, ApplicationModel appModel, AppQueries queries, ViewState viewState)
        {
            var firstStopMotionTrack = GetFirstStopMotionTrack(clip);
            // The index of the clip's last frame, taken from the first stop-motion track. A
            // 12-frame track gives 11, an empty track gives -1, and a clip without such a track
            // gives 0.
            int lastFrameIndex = firstStopMotionTrack != null ? firstStopMotionTrack.Frames.Count - 1 : 0;
            // Stays null when chroma keying is turned off, and the renderer receives null in that
            // case.
            RenderChromaKeySettings chromaKeySettings = null;
            ChromaKeySettings setting = viewState.CaptureChromaKeySettings.Current;
            if (setting.Enabled)
            {
                chromaKeySettings = new RenderChromaKeySettings(setting.Tolerance, setting.Smoothing, setting.Color);
            }

            // The onion-skin override forces a single layer and a live-feed opacity of 0 in place
            // of the user's layer and balance settings.
            int layers = viewState.OnionSkinOverride.Current ? 1 : viewState.OnionSkinLayers.Current;
            double skinBalance = viewState.OnionSkinOverride.Current ? 0 : viewState.OnionSkinBalance.Current;
            var feedData = new LiveFeedData
            {
                Image = sample,
                Transform = viewState.LiveTransform.Current,
                Opacity = skinBalance,
                ChromaKeySettings = chromaKeySettings
            };

            appModel.MediaRendering.RenderController.RenderLiveFrame(target, project, clip, lastFrameIndex, layers, feedData);
        }

        private static StopMotionTrack GetFirstStopMotionTrack(Clip clip)
        {
            foreach (var track in clip.Tracks)
            {

                if (track is StopMotionTrack)
                {
                    return (StopMotionTrack)track;
                }
            }

            return null;
        }
    }
}
