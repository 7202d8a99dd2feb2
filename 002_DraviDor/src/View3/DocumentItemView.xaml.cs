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
            // The name editor takes the keyboard when it shows, so the new name can be typed and
            // committed with Return at once.
            editorName.IsVisibleChanged += (s, e) =>
            {
                if (editorName.IsVisible)
                {
                    editorName.Focus();
                    editorName.SelectAll();
                }
            };
        }
    }
}
