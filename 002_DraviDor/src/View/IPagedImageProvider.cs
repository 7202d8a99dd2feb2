/*
 * Exposes the source image size and fills a caller-supplied System.Drawing Bitmap page at given x
 * and y offsets; InvalidateImage signals changes.
 */
using System;
using System.Windows;
using System.Drawing;

namespace DraviDor.View
{
    //Image for pages
    public interface IPagedImageProvider
    {
        int SourceWidth { get; }
        int SourceHeight { get; }
        event EventHandler InvalidateImage;
        void FillPage(Bitmap page, int xOffset, int yOffset);
    }

}
