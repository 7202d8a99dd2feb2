using System.Windows.Controls;

namespace DraviDor.View3.Dialogs
{
  public partial class NotInTrialView : UserControl
  {
    public NotInTrialView()
    {
      InitializeComponent();
    }
  }
}
