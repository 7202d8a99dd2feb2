/*
 * Loads an image embedded as an application resource and returns its widest frame, such as the
 * largest size in a multi-size icon.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace DraviDor
{
    /// <summary>
    /// Helper class for isolating the loading of resources to avoid WPF issues
    /// </summary>
    public static class ResourceHelper
    {
        /// <summary>
        /// The path is appended right after the pack authority, so it must start with a slash, as
        /// in "/Images/app.ico".
        /// </summary>
        public static BitmapSource LoadPackedImage(string path)
        {
            var decoder = BitmapDecoder.Create(Application.GetResourceStream(new Uri("pack://application:,,," + path, UriKind.Absolute)).Stream,
                BitmapCreateOptions.None, BitmapCacheOption.Default);

            var bestSize = decoder.Frames[0].PixelWidth;
            int bestFrame = 0;
            // Only a strictly wider frame replaces the pick, so among equally wide frames the
            // first one wins.
            for (int i = 0; i < decoder.Frames.Count; i++)
            {
                if (decoder.Frames[i].PixelWidth > bestSize)
                {
                    bestFrame = i;
                    bestSize = decoder.Frames[i].PixelWidth;
                }
            }

            return decoder.Frames[bestFrame];
        }
    }
}
