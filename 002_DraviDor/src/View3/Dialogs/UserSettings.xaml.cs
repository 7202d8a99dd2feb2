/*
 * Code-behind for another WPF user control whose constructor just builds its XAML-declared
 * elements.
 */
using System.Windows.Controls;

namespace DraviDor.View3.Dialogs
{
  /// <summary>
  /// UserSettings.xaml 的交互逻辑
  /// </summary>
  public partial class UserSettings : UserControl
  {
    public UserSettings()
    {
      InitializeComponent();
    }
  }
}
