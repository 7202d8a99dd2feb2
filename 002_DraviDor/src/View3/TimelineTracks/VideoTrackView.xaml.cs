using System.Windows.Controls;

namespace DraviDor.View3.TimelineTracks
{
  /// <summary>
  /// A video track row: one item per video clip, placed on a Canvas by start time.
  /// </summary>
  public partial class VideoTrackView : UserControl
  {
    public VideoTrackView()
    {
      InitializeComponent();

      // Items are dragged along the track; the controller sets the handlers.
      GongSolutions.Wpf.DragDrop.DragDrop.SetIsDragSource(list, true);
      GongSolutions.Wpf.DragDrop.DragDrop.SetIsDropTarget(list, true);
    }
  }
}
