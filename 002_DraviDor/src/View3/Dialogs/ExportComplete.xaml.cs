using System.Windows.Controls;

namespace DraviDor.View3.Dialogs
{
    public partial class ExportComplete : UserControl
    {
        public ExportComplete()
        {
            InitializeComponent();
        }
    }
}
