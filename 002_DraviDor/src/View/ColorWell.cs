/*
 * A control that paints a swatch of its Color. A left click opens a modal ColorPickerWindow with
 * translated captions, owned by the main window, and the chosen colour is written back only when
 * the dialog returns true. Color binds two-way by default, so a bound source receives the picked
 * value. The swatch is redrawn whenever Color or IsEnabled changes, and is drawn at 30% opacity
 * while disabled.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using ColorPicker;
using XamlTranslate;

namespace DraviDor.View
{
    public class ColorWell : System.Windows.Controls.Control
    {
        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(Color), typeof(ColorWell),
            new FrameworkPropertyMetadata(Colors.Black, 
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, 
                new PropertyChangedCallback(ColorChanged)));

        public ColorWell() : base()
        {
            MouseLeftButtonDown += new MouseButtonEventHandler(ColorWell_MouseLeftButtonDown);
            // A transparent brush, rather than none, makes the whole area hit-testable, so clicks
            // reach the handler anywhere on the control.
            Background = new SolidColorBrush(Colors.Transparent);

            IsEnabledChanged += new DependencyPropertyChangedEventHandler(ColorWell_IsEnabledChanged);
        }

        void ColorWell_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            InvalidateVisual();
        }


        void ColorWell_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ColorPickerWindow win = new ColorPickerWindow();
            win.SetText(TranslationManager.TranslateString("ColorPickerTitle"),
                        TranslationManager.TranslateString("OKButton"),
                        TranslationManager.TranslateString("CancelButton"));
            win.Owner = Application.Current.MainWindow;
            win.Color = this.Color;
            if (win.ShowDialog() == true)
            {
                this.Color = win.Color;
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (!IsEnabled)
            {
                // This opacity applies to the rectangle below and is popped by the matching check
                // after it, keeping the push and pop balanced.
                drawingContext.PushOpacity(0.3);
            }

            drawingContext.DrawRectangle(
                new SolidColorBrush(Color), 
                null, 
                new Rect(
                    0, 0,
                    this.ActualWidth, this.ActualHeight));

            if (!IsEnabled)
            {
                drawingContext.Pop();
            }
        }

        private static void ColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null)
                return;
            ColorWell cw = d as ColorWell;
            // Background is also set to the new colour, in addition to the swatch that OnRender
            // draws.
            cw.Background = new SolidColorBrush((Color)e.NewValue);
            cw.InvalidateVisual();
        }
    }
}
