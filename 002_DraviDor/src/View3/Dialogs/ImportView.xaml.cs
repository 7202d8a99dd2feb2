using System.Windows.Controls;

namespace DraviDor.View3.Dialogs
{
  public partial class ImportView : UserControl
  {
    public ImportView()
    {
      InitializeComponent();
    }
  }
}
