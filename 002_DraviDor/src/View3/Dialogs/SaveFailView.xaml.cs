using System.Windows.Controls;

namespace DraviDor.View3.Dialogs
{
  public partial class SaveFailView : UserControl
  {
    public SaveFailView()
    {
      InitializeComponent();
    }
  }
}
