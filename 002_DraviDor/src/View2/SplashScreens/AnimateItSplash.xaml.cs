/*
 * Code-behind for a splash-screen user control that only builds its XAML-declared content.
 */
using System.Windows;
using System.Windows.Controls;

namespace DraviDor.View2.SplashScreens
{
    /// <summary>
    /// Interaction logic for AnimateItSplash.xaml
    /// </summary>
    public partial class AnimateItSplash : UserControl
    {
        public AnimateItSplash()
        {
            // Without this call the control shows nothing.
            InitializeComponent();
        }
    }
}
