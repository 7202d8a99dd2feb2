using System.Windows.Controls;

namespace DraviDor.View3.Dialogs
{
  public partial class ProjectSettingsView : UserControl
  {
    public ProjectSettingsView()
    {
      InitializeComponent();
    }
  }
}
