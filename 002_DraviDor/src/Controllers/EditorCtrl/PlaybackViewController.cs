/*
 * Owns the playback bitmaps: a GDI+ 32bpp ARGB Bitmap that callers draw into between BeginRender
 * and EndRender, and a WPF WriteableBitmap that EndRender copies it into and shows in the clip
 * view's playback image. UpdateAspectRatio must run before the first BeginRender, since it creates
 * both bitmaps and sets the display size. Ending the lifetime disposes the GDI bitmap, after which
 * BeginRender throws.
 */
using System;
using System.Windows;
using System.Threading;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Drawing.Imaging;
using DraviDor.View;
using DraviDor.Imaging;

namespace DraviDor.Controllers.EditorCtrl
{
    public class PlaybackViewController
    {
        public PlaybackViewController(CancellationToken lifetime, ClipView clipView)
        {
            this.clipView = clipView;

            // Only the GDI bitmap is disposed; the WriteableBitmap has no Dispose.
            lifetime.Register(() =>
            {
                if (playbackImage != null)
                {
                    playbackImage.Dispose();
                    playbackImage = null;
                }
            });
        }
        
        public void Clear()
        {
            clipView.playbackView.Source = null;
        }

        public Bitmap BeginRender()
        {
            if (playbackImage == null)
            {
                throw new InvalidOperationException("PlaybackViewController is either not initialized or its lifetime has ended");
            }

            return playbackImage;
        }

        public void EndRender()
        {

            // Copies into the same WriteableBitmap each frame; assigning Source again brings the
            // image back after a Clear.
            playbackImage.CopyPixels32(playbackWpfImage);
            clipView.playbackView.Source = playbackWpfImage;
        }


        /// <summary>
        /// Box the aspect ratio is fitted into before the bitmaps are sized.
        /// </summary>
        static readonly System.Windows.Size BaseRenderTargetSize = new System.Windows.Size(640, 480);

        void UpdatePlaybackSize(int width, int height)
        {
            if(playbackImage != null)
            {
                playbackImage.Dispose();
                playbackImage = null;
            }

            // Both bitmaps are replaced together so their sizes always match.
            playbackWpfImage = null;

            playbackImage = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            // Bgr32 at 96 DPI, so the copy carries no alpha into the displayed image.
            playbackWpfImage = new WriteableBitmap(width, height, 96, 96, System.Windows.Media.PixelFormats.Bgr32, null);
        }

        void UpdatePreviewSize(int width, int height)
        {
            clipView.DisplayWidth.Set((double)width);
            clipView.DisplayHeight.Set((double)height);
        }

        public void UpdateAspectRatio(System.Windows.Size ratio)
        {
            var size = SizeExtensions.ShrinkToAspect(BaseRenderTargetSize, ratio);
            // The int casts truncate fractional sizes to whole pixels.
            var width = (int)size.Width;
            var height = (int)size.Height;
            
            UpdatePlaybackSize(width, height);
            UpdatePreviewSize(width, height);
         }
        
        ClipView clipView;
        Bitmap playbackImage;
        WriteableBitmap playbackWpfImage;

    }
}
