/*
 * Answers read-only questions for the UI from the ApplicationModel given at construction. It
 * renders clip thumbnails, loads stored project preview frames, turns capture and audio module
 * streams into model types, filters thumbnail invalidations by track, and checks whether drawing
 * objects can be grouped, ungrouped or tweened on a frame. The Rx queries only wrap a module
 * observable with Select or Where, so conversion happens as the module emits. The thumbnail and
 * preview methods return a new bitmap that the caller owns, and a missing or unreadable preview
 * falls back to a black blank frame instead of throwing.
 */
using DraviDor.Capture;
using DraviDor.Rendering;
using AudioLib;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;

namespace DraviDor.Model
{
    public class AppQueries
    {
        /// <summary>
        /// The queries read their modules from this model each time they are called; nothing is
        /// cached.
        /// </summary>
        private ApplicationModel appModel;

        public AppQueries(ApplicationModel appModel)
        {
            this.appModel = appModel;
        }

        /// <summary>
        /// Renders frame 0 of the clip, with no watermark, into a 32-bit bitmap of the requested
        /// size. It then copies that into a 24-bit bitmap and disposes the 32-bit one. The caller
        /// must dispose the result.
        /// </summary>
        public Bitmap RenderClipThumbnail(Project project, Clip clip, int width, int height)
        {
            var bi = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            appModel.MediaRendering.RenderController.RenderClipFrame(bi, project, clip, 0, showWatermark: false);

            // Because bi is 32-bit, ConvertToFormat returns a new bitmap here, so disposing bi on
            // the next line does not dispose the result.
            Bitmap bi24 = ConvertToFormat(bi, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            bi.Dispose();
            return bi24;
        }

        // http://stackoverflow.com/questions/9949407/bitmap-pixelformat-showing-format32bppargb-instead-of-format24bpprgb
        private static Bitmap ConvertToFormat(System.Drawing.Bitmap source, System.Drawing.Imaging.PixelFormat format)
        {
            if (source == null)
            {
                throw new ArgumentException("Source bitmap cannot be null");
            }
            // When the format already matches, the source itself is returned, not a copy. A caller
            // that later disposes the source also disposes the result.
            if (source.PixelFormat == format)
            {
                return source;
            }
            // Draws the source unscaled at the origin into a blank bitmap of the same size, so
            // GDI+ converts the pixels to the target format.
            var copy = new Bitmap(source.Width, source.Height, format);
            using (var gr = Graphics.FromImage(copy))
            {
                gr.DrawImageUnscaled(source, 0, 0);
                return copy;
            }
        }

        /// <summary>
        /// frame is a file name relative to the preview's project folder. A null or empty name, a
        /// missing file, or any exception while reading or decoding gives a fresh blank frame.
        /// </summary>
        public Bitmap GetProjectPreviewFrame(string frame, ProjectPreview preview)
        {
            if (string.IsNullOrEmpty(frame))
            {
                return GetBlankPreviewFrame();
            }

            try
            {
                string frameFile = Path.Combine(preview.ProjectFolder, frame);

                // Prevent a crash
                if (string.IsNullOrEmpty(frameFile) || !File.Exists(frameFile))
                {
                    return GetBlankPreviewFrame();
                }

                // The file is read into memory, so it is not held open, and the stream stays
                // alive with the bitmap, which reads from it for its whole lifetime.
                MemoryStream stream = new MemoryStream(File.ReadAllBytes(frameFile));
                return (Bitmap)System.Drawing.Image.FromStream(stream);
            }
            catch
            {
                return GetBlankPreviewFrame();
            }
        }

        /// <summary>
        /// A 120x90 black template created on first use and shared by all instances. It is only
        /// ever cloned, never handed out, so callers may dispose what they receive.
        /// </summary>
        private static Bitmap blankPreviewFrame;
        private static Bitmap GetBlankPreviewFrame()
        {
            if (blankPreviewFrame == null)
            {
                Bitmap b = new Bitmap(120, 90, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                using (var g = Graphics.FromImage(b))
                {
                    g.Clear(System.Drawing.Color.Black);
                }
                blankPreviewFrame = b;
            }

            return (Bitmap)blankPreviewFrame.Clone();
        }

        /// <summary>
        /// Each device list the module emits is projected into CaptureInput wrappers. The inner
        /// Select is lazy, so the wrappers are rebuilt every time a subscriber enumerates the list.
        /// </summary>
        public IObservable<IEnumerable<CaptureInput>> GetCaptureDevices()
        {
            return appModel.CaptureModule.GetDevices().Select(x => x.Select(y => new CaptureInput(y)));
        }

        public IObservable<IEnumerable<CameraPropertyInfo>> GetSupportedCameraProperties()
        {
            // Item1 is cast to CaptureDeviceProperty, so the module's property identifiers must
            // line up with that enum's values.
            return appModel.CaptureModule.GetSupportedCameraProperties().Select(x => x.Select(y => new CameraPropertyInfo((CaptureDeviceProperty)y.Item1, y.Item2)));
        }

        public IObservable<Tuple<CaptureDeviceProperty, CameraPropertyState>> GetCameraPropertyStateChanges()
        {
            return appModel.CaptureModule.GetCameraPropertyChanges().Select(x => new Tuple<CaptureDeviceProperty, CameraPropertyState>((CaptureDeviceProperty)x.Item1, x.Item2));
        }
        
        public IObservable<CaptureInput> GetSelectedCaptureDevice()
        {
            return appModel.CaptureModule.GetCurrentDevice().Select(x => new CaptureInput(x));
        }

        public IObservable<IEnumerable<CaptureInputFormat>> GetFormats()
        {
            return appModel.CaptureModule.GetFormats().Select(x => x.Select(y => new CaptureInputFormat(y.Width, y.Height, y.Compression)));
        }

        public IObservable<CaptureInputFormat?> GetCurrentFormat()
        {
            // A null format from the module stays null. Otherwise width, height and compression
            // are copied into a new CaptureInputFormat.
            return appModel.CaptureModule.GetCurrentFormat().Select(x => x == null ? (CaptureInputFormat?)null : new CaptureInputFormat(x.Value.Width, x.Value.Height, x.Value.Compression));
        }

        public IObservable<CameraStatus> CameraStatus()
        {
            return appModel.CaptureModule.GetCameraStatus();
        }

        public IObservable<int> NumVideoDevices()
        {
            return appModel.CaptureModule.GetNumVideoDevices();
        }
        
        public IObservable<IList<AudioCaptureDevice>> GetAudioCaptureDevices()
        {
            // Unlike the video device lists, each audio list is built with ToList. It therefore
            // satisfies IList and is created once per emission.
            return appModel.MediaAudio.AudioCaptureModule.GetDevices().Select(x => x.Select(y => new AudioCaptureDevice(y)).ToList());
        }

        public IObservable<AudioCaptureDevice> GetSelectedAudioDevice()
        {
            return appModel.MediaAudio.AudioCaptureModule.GetSelectedDevice().Select(x => new AudioCaptureDevice(x));
        }

        public IObservable<double> GetAudioSignalVolume()
        {
            return appModel.MediaAudio.AudioCaptureModule.GetSignalVolume();
        }
        
        /// <summary>
        /// Passes on only the invalidations whose Item1 equals the given track, and emits their
        /// Item2.
        /// </summary>
        public IObservable<int> ThumbInvalidationsForTrack(Track track)
        {
            return appModel.ScreenState.ViewModelMessaging.ThumbInvalidated.Where(x => x.Item1 == track).Select(x => x.Item2);
        }

        /// <summary>
        /// Sorts the selection by top-level group. An object inside a group adds that root group to
        /// a set, so several objects of one group count once. Loose objects are collected
        /// separately.
        /// </summary>
        public bool CanGroupDrawingObjects(IEnumerable<DrawingObject> objects, DrawingTrack track)
        {
            // An empty selection can never be grouped.
            if (objects.Count() == 0)
            {
                return false;
            }

            HashSet<DrawingGroup> rootGroups = new HashSet<DrawingGroup>();
            List<DrawingObject> nonGroupObjects = new List<DrawingObject>();

            foreach (var obj in objects)
            {
                DrawingGroup objRootGroup = track.RootGroupOf(obj);
                if (objRootGroup != null)
                {
                    rootGroups.Add(objRootGroup);
                }
                else
                {
                    nonGroupObjects.Add(obj);
                }
            }

            // Refuses only two cases: everything already sits in exactly one root group, or the
            // selection is a single loose object. Two loose objects give counts 2 and 0, so true.
            // Three objects of one group give 0 and 1, so false. One loose object plus one group
            // gives 1 and 1, so true.
            bool canBeGrouped =
                // Not all already in one group
                (nonGroupObjects.Count != 0 || rootGroups.Count != 1) &&
                // Not a single group
                (nonGroupObjects.Count != 1 || rootGroups.Count != 0);

            return canBeGrouped;
        }

        /// <summary>
        /// True when at least one selected object belongs to some group, even if others are loose.
        /// An empty selection gives false.
        /// </summary>
        public bool CanUngroupDrawingObjects(IEnumerable<DrawingObject> objects, DrawingTrack track)
        {
            HashSet<DrawingGroup> rootGroups = new HashSet<DrawingGroup>();

            foreach (var obj in objects)
            {
                DrawingGroup objRootGroup = track.RootGroupOf(obj);
                if (objRootGroup != null)
                {
                    rootGroups.Add(objRootGroup);
                }
            }

            return rootGroups.Count() > 0;
        }

        /// <summary>
        /// Apart from single-frame objects, only an object's last frame, StartFrame + FrameSpan -
        /// 1, can start a tween. For StartFrame 10 and FrameSpan 3, only frame 12 returns true.
        /// </summary>
        public static bool ObjectCanStartTween(DrawingObject obj, int frame)
        {
            // A single frame may get a tween
            if (obj.FrameSpan == 1)
            {
                return true;
            }
            return obj.StartFrame + obj.FrameSpan - 1 == frame;
        }

        /// <summary>
        /// True if any one object qualifies, so a mixed selection counts. An empty selection gives
        /// false.
        /// </summary>
        public bool CanStartTweenOn(IEnumerable<DrawingObject> objects, int frame)
        {
            return objects.Any(x => ObjectCanStartTween(x, frame));
        }

        public bool CanEndTweenOn(IEnumerable<DrawingObject> objects, int frame)
        {
            // True if any object does not end exactly on frame, that is, StartFrame + FrameSpan
            // differs from frame + 1. For StartFrame 10 and FrameSpan 3, frame 12 gives 13 against
            // 13, so false for that object, while frame 15 gives 13 against 16, so true.
            return objects.Any(x => x.StartFrame + x.FrameSpan != frame + 1);
        }

        public IEnumerable<DrawingObject> DrawingObjectsForFrame(DrawingTrack track, int frame)
        {
            // Each object decides its own visibility through ShowOnFrame. The result is lazy and
            // re-reads track.Objects every time it is enumerated.
            return track.Objects.Where(x => x.ShowOnFrame(frame));
        }
    }
}
