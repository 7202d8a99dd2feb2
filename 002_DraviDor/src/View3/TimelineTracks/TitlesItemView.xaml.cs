using System.Windows.Controls;

namespace DraviDor.View3.TimelineTracks
{
  public partial class TitlesItemView : UserControl
  {
    public TitlesItemView()
    {
      InitializeComponent();
    }
  }
}
