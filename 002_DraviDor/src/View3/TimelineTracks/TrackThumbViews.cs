/*
 * Builds the WPF thumbnail for a timeline track: a grid with a button sized by track kind, an icon
 * image chosen by track kind as the button's content, and a semi-transparent rectangle over it.
 * Stop-motion tracks take their button height from a height stream, subscribed with the given
 * lifetime token. Drawing and video tracks are fixed at 50 and all others at 25. Track types
 * without an icon cause an ArgumentException while the thumbnail is built.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using DraviDor.Model;
using TimelineLib;

namespace DraviDor.View3.TimelineTracks
{
    public static class TrackThumbViews
    {
        public static FrameworkElement ConstructTrackThumb(CancellationToken lifetime, Track track, IObservable<double> smHeightStream)
        {
            var grid = new Grid();

            var trackButton = new TrackButton();
            if (track is StopMotionTrack)
            {
                // No fixed height is set here, so the button keeps its default height until the
                // stream delivers a value.
                smHeightStream.Subscribe(value => { trackButton.Height = value; }, lifetime);
            }
            else if (track is DrawingTrack || track is VideoTrack)
            {
                trackButton.Height = 50;
            }
            else
            {
                trackButton.Height = 25;
            }
            grid.Children.Add(trackButton);

            // Added after the button, so it draws on top of it in the same grid cell; its fill is
            // black at alpha 64 of 255, about 25% opacity, and it starts hidden.
            var overlay = new Rectangle();
            grid.Children.Add(overlay);

            // For an unsupported track type this call throws, so no grid is returned.
            trackButton.Content = GetTrackThumbImage(lifetime, track);

            overlay.Visibility = Visibility.Hidden;
            overlay.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(64, 0, 0, 0));

            return grid;
        }

        /// <summary>
        /// Tests the track type in order and loads an icon by relative pack URI: stop-motion,
        /// drawing and video icons are 20 by 20, audio and titles icons 16 by 16, all scaled
        /// uniformly.
        /// </summary>
        private static Image GetTrackThumbImage(CancellationToken lifetime, Track track)
        {
            var img = new Image { Stretch = System.Windows.Media.Stretch.Uniform };
            if (track is StopMotionTrack)
            {
                img.Width = 20;
                img.Height = 20;
                img.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/DraviDor;component/View/Images/track_stopmotion.png", UriKind.Relative));
            }
            else if (track is DrawingTrack)
            {
                img.Width = 20;
                img.Height = 20;
                img.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/DraviDor;component/View/Images/track_drawing.png", UriKind.Relative));
            }
            else if (track is VideoTrack)
            {
                img.Width = 20;
                img.Height = 20;
                img.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/DraviDor;component/View/Images/track_video.png", UriKind.Relative));
            }
            else if (track is AudioTrack)
            {
                img.Width = 16;
                img.Height = 16;
                img.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/DraviDor;component/View/Images/track_audio.png", UriKind.Relative));
            }
            else if (track is MyTitlesTrack)
            {
                img.Width = 16;
                img.Height = 16;
                img.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/DraviDor;component/View/Images/track_titles.png", UriKind.Relative));
            }
            else
            {
                // Reached by any track matching none of the five checked types.
                throw new ArgumentException("Track type not supported: " + track.GetType());
            }

            return img;
        }
    }
}
