using System.Windows.Controls;

namespace DraviDor.View3.Dialogs
{
    public partial class ExportSetup : UserControl
    {
        public ExportSetup()
        {
            InitializeComponent();
        }
    }
}
