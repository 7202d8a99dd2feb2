using System.Windows;
using System.Windows.Controls;

namespace DraviDor.View2.SplashScreens
{
    /// <summary>
    /// Interaction logic for ICA2Splash.xaml
    /// </summary>
    public partial class ICA2Splash : UserControl
    {
        public ICA2Splash()
        {
            // Builds the panel from its markup; skipping this leaves it blank.
            InitializeComponent();
        }
    }
}
