/*
 * An IPagedImageProvider that hands page filling to a delegate given at construction and lets its
 * owner raise InvalidateImage on demand; SourceWidth and SourceHeight are plain settable values.
 */
using DraviDor.View;
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;

namespace DraviDor.View2.Tracks
{
    public class PagedImageProxy : IPagedImageProvider
    {
        Action<Bitmap, int, int> fillPageAction;
        public int SourceWidth { get; set; }
        public int SourceHeight { get; set; }

        public void FillPage(Bitmap page, int xOffset, int yOffset)
        {
            // With a null delegate, FillPage does nothing.
            if (fillPageAction != null)
                fillPageAction(page, xOffset, yOffset);
        }

        public PagedImageProxy(Action<Bitmap, int, int> fillPageAction) {
            this.fillPageAction = fillPageAction;
        }

        public void OnInvalidateImage() {
            if (InvalidateImage != null)
                InvalidateImage(this, null);
        }

        public event EventHandler InvalidateImage;
    }
}
