using System.Windows.Controls;

namespace DraviDor.View3.Dialogs
{
  public partial class RegistrationView : UserControl
  {
    public RegistrationView()
    {
      InitializeComponent();
    }
  }
}
