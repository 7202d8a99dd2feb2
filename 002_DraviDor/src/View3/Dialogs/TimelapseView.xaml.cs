using System.Windows.Controls;
using LorsaRix.Common.Control;
using LorsaRix.Common.Language.GlobalResources;
using LorsaRix.Common.Language.GlobalResources.KeysCommon3D;
using MvvmLib;
using TimelineLib;

namespace DraviDor.View3.Dialogs
{
  /// <summary>
  /// TimelapseView.xaml 的交互逻辑
  /// </summary>
  public partial class TimelapseView : UserControl
  {
    public TimelapseView()
    {
      // Builds the XAML tree; named controls like startButton stay null until this call.
      InitializeComponent();
    }
  }
}
