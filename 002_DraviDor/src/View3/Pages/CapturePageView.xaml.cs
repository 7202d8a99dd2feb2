using System.Windows.Controls;

namespace DraviDor.View3.Pages
{
  /// <summary>
  /// The capture tab's sidebar page; CapturePageController wires it.
  /// </summary>
  public partial class CapturePageView : UserControl
  {
    public CapturePageView()
    {
      InitializeComponent();
    }
  }
}
