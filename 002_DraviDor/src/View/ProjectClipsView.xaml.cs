namespace DraviDor.View
{
    using System.Windows.Controls;
    using System.Windows.Media;

    public partial class ProjectClipsView : UserControl
    {
        public ProjectClipsView()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which assigns panel; FindResource throws on missing
            // keys.
            panel.Background = (Brush) FindResource("ica2PanelFill");
            crossbar.Background = (Brush) FindResource("ica2TabBackground");
        }
    }
}
