using System.Windows;
using System.Windows.Controls;

namespace DraviDor.View
{
    /// <summary>
    /// Interaction logic for AudioLibraryView.xaml
    /// </summary>
    public partial class AudioLibraryView : UserControl
    {
        public AudioLibraryView()
        {
            // Creates the panel from its markup; named elements stay null until then.
            InitializeComponent();
        }
    }
}
