using System.Windows.Controls;

namespace DraviDor.View3.Dialogs
{
  public partial class AboutView : UserControl
  {
    public AboutView()
    {
      InitializeComponent();
    }
  }
}
