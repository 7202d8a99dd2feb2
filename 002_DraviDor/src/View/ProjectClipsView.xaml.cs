/*
 * Code-behind for a WPF control that lists project clips: the constructor paints two named
 * elements from resources, and each clip thumbnail's mouse and name-editor events are forwarded as
 * commands resolved at runtime from that thumbnail's view model.
 */
namespace DraviDor.View
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using DraviDor.ViewModel;
    using MvvmLib;

    public partial class ProjectClipsView : UserControl
    {
        public ProjectClipsView()
        {
            InitializeComponent();
            // Runs after InitializeComponent, which creates the panel and crossbar fields;
            // FindResource throws if a key is missing.
            panel.Background = (Brush) FindResource("ica2PanelFill");
            crossbar.Background = (Brush) FindResource("ica2TabBackground");
        }

        // The clip thumbnails pass these events to the commands of their view model.

        private void ClipThumb_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ThumbCommands(sender).MouseLeftButtonDown.Execute(new SCommandArgs(e));
        }

        private void ClipThumbEditor_LostFocus(object sender, RoutedEventArgs e)
        {
            // Editor events send the sender along with the arguments, unlike the mouse event.
            ThumbCommands(sender).EditorLostFocus.Execute(new EventParameters(sender, e));
        }

        private void ClipThumbEditor_KeyDown(object sender, KeyEventArgs e)
        {
            ThumbCommands(sender).EditorKeyDown.Execute(new EventParameters(sender, e));
        }

        // The name editor takes the keyboard when it shows, so the new name can be typed at once.
        private void ClipThumbEditor_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var editor = (TextBox)sender;
            if (editor.IsVisible)
            {
                editor.Focus();
                // Selecting all makes typed text replace the whole old name.
                editor.SelectAll();
            }
        }

        /// <summary>
        /// Throws InvalidCastException unless the sender's DataContext is a ClipThumbViewModel;
        /// because the result is dynamic, a missing command member fails only when called.
        /// </summary>
        private static dynamic ThumbCommands(object sender)
        {
            return ((ClipThumbViewModel)((FrameworkElement)sender).DataContext).TempChildVM;
        }
    }
}
