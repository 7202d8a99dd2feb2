using System.Windows.Controls;

namespace DraviDor.View3
{
    /// <summary>
    /// The project library screen: the list of projects and the buttons that act on them.
    /// </summary>
    public partial class DocumentsView : UserControl
    {
        public DocumentsView()
        {
            InitializeComponent();
        }
    }
}
