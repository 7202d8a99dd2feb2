using System.Windows.Controls;

namespace DraviDor.View3.Dialogs
{
  public partial class ShareView : UserControl
  {
    public ShareView()
    {
      InitializeComponent();
    }
  }
}
