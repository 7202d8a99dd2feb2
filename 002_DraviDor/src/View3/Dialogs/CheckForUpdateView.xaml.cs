using System.Windows.Controls;

namespace DraviDor.View3.Dialogs
{
  public partial class CheckForUpdateView : UserControl
  {
    public CheckForUpdateView()
    {
      InitializeComponent();
    }
  }
}
