using System.Windows.Controls;

namespace DraviDor.View3
{
    /// <summary>
    /// One project in the library list: its name (or the name editor while renaming), its info
    /// text and its preview frames.
    /// </summary>
    public partial class DocumentItemView : UserControl
    {
        public DocumentItemView()
        {
            InitializeComponent();
        }
    }
}
