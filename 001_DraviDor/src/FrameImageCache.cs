/*
 * Loads frame images from the project folder on demand and shares each decoded bitmap among
 * callers through a reference-counted lazy dictionary keyed by frame and quality. The dictionary's
 * factory reads and decodes the file and pairs the result with a disposer for both the bitmap and
 * its stream. GetFrameImage takes a reference and, when an image exists, wraps it in a ResourceRef
 * whose release action gives the reference back. A load that fails yields None, and its reference
 * is released at once.
 */
using System;
using DraviDor.Utility;
using System.Drawing;
using System.IO;
using DraviDor.Model;
using System.Windows;

namespace DraviDor
{
    public class FrameImageCache
    {
        private readonly string projectFolder;
		/// <summary>
		/// The key pairs a frame with a quality, so raw, preview and thumbnail images of one frame
		/// are held apart.
		/// </summary>
		private readonly RefCountedLazyDictionary<Tuple<Model.Frame, FrameQuality>, Option<Bitmap>> frameImages;

        public FrameImageCache(string projectFolder)
        {
            this.projectFolder = projectFolder;

			frameImages = new RefCountedLazyDictionary<Tuple<Model.Frame, FrameQuality>, Option<Bitmap>>(
                key => 
                {
                    try
                    {
                        // The file is read into memory, so no file lock is held, while the stream
                        // the bitmap decodes from stays open for the bitmap's lifetime.
                        var input = new MemoryStream(File.ReadAllBytes(GetFrameImagePath(projectFolder, key.Item1, key.Item2)));
                        var image = (Bitmap)Image.FromStream(input);
                        // Disposing the bitmap alone would leave the memory stream open, so the
                        // disposer closes both.
                        return Tuple.Create((Option<Bitmap>)new Some<Bitmap>(image), (IDisposable)new DelegateDisposable(() => { image.Dispose(); input.Dispose(); }));
                    }
                    catch
                    {
                        // Any exception, such as a missing or undecodable file, becomes None with
                        // DelegateDisposable.NullDisposable instead of reaching the caller.
                        return Tuple.Create((Option<Bitmap>)new None<Bitmap>(), DelegateDisposable.NullDisposable);
                    }
                });
        }

        public Option<ResourceRef<Bitmap>> GetFrameImage(Model.Frame frame, FrameQuality quality)
        {
            var key = Tuple.Create(frame, quality);
			var result = frameImages.AllocRef(key);
            if (result.IsSome)
            {
                return new Some<ResourceRef<Bitmap>>(new ResourceRef<Bitmap>(result.Value, () => frameImages.ReleaseRef(key)));
            }
            else
            {
                // AllocRef took a reference even though there is no image, so it is given back
                // here; the caller gets a releaser only when a bitmap exists.
                frameImages.ReleaseRef(key);
                return new None<ResourceRef<Bitmap>>();
            }
        }

        static private string GetFrameImagePath(string projectFolder, Model.Frame frame, FrameQuality quality)
        {
            switch (quality)
            {
                case FrameQuality.Raw:
					return Path.Combine(projectFolder, frame.RawImagePath);
                case FrameQuality.Thumb:
					return Path.Combine(projectFolder, frame.ThumbnailPath);
                // Any quality other than Raw and Thumb falls back to the preview path.
                default:
					return Path.Combine(projectFolder, frame.PreviewPath);
            }
        }
    }
}
