using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DraviDor.View
{
    /// <summary>
    /// Overlay that shows the active dialog centred over a shade covering the window. It is
    /// collapsed while Content is null.
    /// </summary>
    public class ModalDialogHost : ContentControl
    {
        public ModalDialogHost()
        {
            var dialogBox = new FrameworkElementFactory(typeof(Border));
            dialogBox.SetValue(Border.BackgroundProperty, SystemColors.WindowBrush);
            dialogBox.SetValue(Border.PaddingProperty, new Thickness(16));
            dialogBox.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            dialogBox.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            dialogBox.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));

            // The shade takes the clicks meant for the content below it.
            var shade = new FrameworkElementFactory(typeof(Border));
            shade.SetValue(Border.BackgroundProperty, new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)));
            shade.AppendChild(dialogBox);

            Template = new ControlTemplate(typeof(ModalDialogHost)) { VisualTree = shade };
            Visibility = Visibility.Collapsed;
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            Visibility = newContent == null ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
