/*
 * Supplies starting values for chroma keying, drawing tracks and onion skinning, plus base sizes
 * and scale factors for frame layout. DefaultChromaKeySettings is a single shared instance created
 * once by the static constructor, with keying disabled and pure green as the key color.
 */
using System.Drawing;
using System.Windows.Media;

namespace DraviDor.Model
{
    public static class ApplicationDefaults
    {
        public static readonly ChromaKeySettings DefaultChromaKeySettings;
        static ApplicationDefaults()
        {
            DefaultChromaKeySettings = new ChromaKeySettings()
            {
                Enabled = false,
                Tolerance = .4,
                Smoothing = .1,
                Color = System.Windows.Media.Color.FromRgb(0, 255, 0)
            };
        }
        public const int DefaultDrawingTrackLength = 12;
        public const double DefaultNormalizedFrameWidth = 1;
        public const int DefaultOnionSkinLayers = 0;
        public const double DefaultOnionSkinBalance = .5;

        public const double BaseStopMotionHeight = 50;
        public const double BaseFrameWidth = 67;
        public const double FrameBigScale = 2.0;
        public const double FrameSmallScale = 1.0;
    }
}
