/*
 * Holds chroma-key tolerance, smoothing and key color, set by the constructor. The setters are
 * public, so the values can change afterwards.
 */
using System.Windows.Media;

namespace DraviDor.Rendering
{
    public class RenderChromaKeySettings
    {
        public double Tolerance { get; set; }
        public double Smoothing { get; set; }
        public Color Color { get; set; }

        public RenderChromaKeySettings(double tolerance, double smoothing, Color color)
        {
            Tolerance = tolerance;
            Smoothing = smoothing;
            Color = color;
        }
    }
}
