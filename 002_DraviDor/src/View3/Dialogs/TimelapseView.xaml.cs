/*
 * Code-behind for a WPF user control that only loads its XAML layout.
 */
using System.Windows.Controls;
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
      InitializeComponent();
    }
  }
}
