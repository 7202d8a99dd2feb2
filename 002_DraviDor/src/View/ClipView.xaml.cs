/*
 * Code-behind for a clip editing view that wraps single properties of its XAML controls as
 * IUIValue objects. Through these, other code can read or drive the undo and redo buttons' enabled
 * state, the display container's size, the timeline's scale, frame rate and scroll offset, the
 * zoom slider and the play toggle. InitializeComponent has to run before the wrappers are built,
 * because each wrapper captures a named element that it creates. The constructor also swaps the
 * play and stop icons as the toggle changes, and takes its timeline fill and tab template from
 * resources.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Drawing = System.Drawing;
using XamlTranslate;
using System.Reactive.Linq;
using System.Windows.Markup;
using System.Threading;
using DraviDor.WpfHelpers;
using System.Reactive.Subjects;
using System.Collections.Specialized;
using NotifyCollectionChangedEventHandler = System.Collections.Specialized.NotifyCollectionChangedEventHandler;
using NotifyCollectionChangedEventArgs = System.Collections.Specialized.NotifyCollectionChangedEventArgs;
using DraviDor.View2;
using DraviDor.Model;

namespace DraviDor.View
{
    /// <summary>
    /// Interaction logic for ClipView.xaml
    /// </summary>
    public partial class ClipView : UserControl
    {
        /// <summary>
        /// Each wrapper pairs one element with one of its dependency properties; the getters below
        /// hand them out only as IUIValue.
        /// </summary>
        private UIValue canUndo;
        private UIValue canRedo;
        private UIValue displayWidth;
        private UIValue displayHeight;
        private UIValue timelinePixelsPerSecond;
        private UIValue timelineFramesPerSecond;
        private UIValue zoomSliderValue;
        private UIValue playChecked;
        /// <summary>
        /// The timeline's horizontal offset is wrapped by property name and change-event name
        /// rather than by a dependency property.
        /// </summary>
        private PropertyUIValue timelineHorizontalScroll;

        public IUIValue CanUndo { get { return canUndo; } }
        public IUIValue CanRedo { get { return canRedo; } }
        public IUIValue DisplayWidth { get { return displayWidth; } }
        public IUIValue DisplayHeight { get { return displayHeight; } }
        public IUIValue TimelinePixelsPerSecond { get { return timelinePixelsPerSecond; } }
        public IUIValue TimelineFramesPerSecond { get { return timelineFramesPerSecond; } }
        public IUIValue ZoomSliderValue { get { return zoomSliderValue; } }
        public IUIValue PlayChecked { get { return playChecked; } }
        public IUIValue TimelineHorizontalScroll { get { return timelineHorizontalScroll; } }

        /// <summary>
        /// Its token scopes the play-toggle watcher set up in the constructor.
        /// </summary>
        CancellationTokenSource viewLifetime = new CancellationTokenSource();

        public ClipView()
        {
            InitializeComponent();

            canUndo = new UIValue(undoButton, IsEnabledProperty);
            canRedo = new UIValue(redoButton, IsEnabledProperty);
            displayWidth = new UIValue(displayContainer, WidthProperty);
            displayHeight = new UIValue(displayContainer, HeightProperty);
            timelinePixelsPerSecond = new UIValue(timelineControl, TimelineLib.TimelineControl.PixelsPerSecondProperty);
            timelineFramesPerSecond = new UIValue(timelineControl, TimelineLib.TimelineControl.FramesPerSecondProperty);
            zoomSliderValue = new UIValue(zoomSlider, RangeBase.ValueProperty);
            playChecked = new UIValue(playButton, System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty);
            timelineHorizontalScroll = new PropertyUIValue(timelineControl, "HorizontalOffset", "HorizontalOffsetChanged");

            // IsChecked is nullable, and only true shows the stop icon, so false and null both
            // show the play icon. Hidden rather than Collapsed keeps each icon's layout space
            // while they swap.
            viewLifetime.Token.WhenChanged<bool?>(playButton, System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, value => {
                playIcon.Visibility = value == true ? Visibility.Hidden : Visibility.Visible;
                stopIcon.Visibility = value != true ? Visibility.Hidden : Visibility.Visible;
            });

            timelineArea.Fill = (Brush)FindResource("ica2TimelineAreaFill");

            // Registers the found template in this control's own resources under the key
            // TabControlTemplate, so lookups by that key inside the view resolve to it. Add throws
            // if that key is already present locally.
            Resources.Add("TabControlTemplate", FindResource("ica2TabTemplate"));
        }
    }
}
