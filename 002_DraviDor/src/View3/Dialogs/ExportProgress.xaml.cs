using System.Windows.Controls;

namespace DraviDor.View3.Dialogs
{
    public partial class ExportProgress : UserControl
    {
        public ExportProgress()
        {
            InitializeComponent();
        }
    }
}
