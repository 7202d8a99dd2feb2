/*
 * Exposes width and height, fills a caller-supplied System.Drawing Bitmap returning a bool, and
 * raises the argument-less Invalidate.
 */
using System;
using System.Windows;
using System.Drawing;

namespace DraviDor.View
{
    public interface ILiveImageProvider
    {
        event Action Invalidate;
        int GetWidth();
        int GetHeight();
        bool FillImage(Bitmap image);
    }
}
