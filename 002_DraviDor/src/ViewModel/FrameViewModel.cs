/*
 * Exposes one stop-motion frame's thumbnail and width to the view. Thumbnail invalidations for the
 * track are filtered to this frame's current index and primed with true, so a first bitmap
 * appears. Each invalidation tells the thumb renderer to invalidate and publishes a fresh
 * ProxyBitmapSource that renders its pixels on demand. Width follows the pixels-per-frame stream.
 * Both subscriptions sit in the child view model's dispose list, so Dispose ends them.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Media.Imaging;
using MvvmLib;
using DraviDor.ReactiveModelView;

namespace DraviDor.ViewModel
{
    public class FrameViewModel : ViewModelBase, IDisposable
    {
        private FRPViewModel tempChildVm = new FRPViewModel();
        public FRPViewModel TempChildVM { get { return tempChildVm; } }

        internal Model.Frame Frame { get; private set; }

        public FrameViewModel(int frameId, IObservable<double> pixelsPerFrameStream, Model.Project project, Model.Clip clip,
            Model.StopMotionTrack track, Model.AppQueries queries,
            Model.ApplicationModel appModel)
        {
            // The frame is looked up once by id, and the Frame object is kept so each invalidation
            // can find its current index with IndexOf.
            Frame = track.Frames[track.idToIndex[frameId]];

            var invalidateStream = queries.ThumbInvalidationsForTrack(track)
                .Where(x => x == track.Frames.IndexOf(Frame))
                .Select(x => true)
                .Prime(true);
            tempChildVm.AddToDisposeList(
                invalidateStream
                    .Subscribe(a => {
                        // Both the id check and the index are evaluated on every event, so a
                        // removed frame is skipped and a moved frame uses its new index.
                        if (track.idToIndex.ContainsKey(frameId)) {
                            appModel.MediaRendering.ThumbRenderer.Invalidate(clip, track, track.idToIndex[frameId]);
                        }
                    }));

            Func<System.Windows.Media.Imaging.BitmapSource> makeSource =
                () => new ProxyBitmapSource(133, 100,
                    buffer => {
                        // The frame may have left the track while its bitmap is still shown.
                        if (track.idToIndex.ContainsKey(frameId)) {
                            appModel.MediaRendering.ThumbRenderer.Render(project, clip, track, track.idToIndex[frameId], buffer);
                        }
                    });

            // Each invalidation maps to a new source object, so the bound value changes instead of
            // repeating the previous bitmap.
            tempChildVm.RegisterOutput<BitmapSource>("BitmapSource",
                invalidateStream.Select(x => makeSource()));

            tempChildVm.AddToDisposeList(
                pixelsPerFrameStream.Subscribe(x => {
                    Width = x;
                    // Width is a plain property, so the change has to be raised by hand.
                    OnPropertyChanged("Width");
                }));
        }

        public double Width { get; private set; }

        public void Dispose()
        {
            tempChildVm.Dispose();
        }
    }
}
