/*
 * Holds one live feed frame with its opacity, transform and chroma-key settings. Transform starts
 * as None and the other members start unset.
 */
using DraviDor.Model;

namespace DraviDor.Rendering
{
    public class LiveFeedData
    {
        public System.Drawing.Bitmap Image { get; set; }
        public double Opacity { get; set; }
        public CaptureFeedTransform Transform { get; set; }
        public RenderChromaKeySettings ChromaKeySettings { get; set; }
        public LiveFeedData()
        {
            Transform = CaptureFeedTransform.None;
        }
    }
}
