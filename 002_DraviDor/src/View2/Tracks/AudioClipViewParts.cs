using System.Windows.Controls;

namespace DraviDor.View2.Tracks
{
    /// <summary>
    /// Data associated with an AudioClipView.
    /// </summary>
    public class AudioClipViewParts 
    {
        /// <summary>
        /// The containing ListBoxItem.
        /// </summary>
        public ListBoxItem ListBoxItem;

        /// <summary>
        /// The bitmap source for the image proxy.
        /// </summary>
        public PagedImageProxy ImageProxy;
    }
}
