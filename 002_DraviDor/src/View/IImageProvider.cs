/*
 * Supplies a WPF BitmapSource on request and raises Invalidated when the image changes.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace DraviDor.View
{
    //Image abstractions
    public interface IImageProvider
    {
        event EventHandler Invalidated;
        BitmapSource GetImage();
    }
}
