using System.Windows.Controls;

namespace DraviDor.View3.TimelineTracks
{
  public partial class VideoItemView : UserControl
  {
    public VideoItemView()
    {
      InitializeComponent();
    }
  }
}
