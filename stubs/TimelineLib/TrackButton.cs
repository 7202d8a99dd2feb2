// Stands in for the track header button of the timeline control library.
using System.Windows;
using System.Windows.Controls;

namespace TimelineLib
{
    /// <summary>
    /// The button at the left of a track row, showing the track's icon as Content.
    /// </summary>
    public class TrackButton : Button
    {
        public TrackButton()
        {
            Focusable = false;
            Padding = new Thickness(4, 0, 4, 0);
            HorizontalContentAlignment = HorizontalAlignment.Center;
            VerticalContentAlignment = VerticalAlignment.Center;
        }
    }
}
