using System.Windows.Controls;

namespace DraviDor.View3.Dialogs
{
  public partial class ProjectOpenFailView : UserControl
  {
    public ProjectOpenFailView()
    {
      InitializeComponent();
    }
  }
}
