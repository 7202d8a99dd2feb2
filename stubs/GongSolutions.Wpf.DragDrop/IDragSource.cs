// Stands in for the drag source interface of the ItemsControl drag-and-drop library.
namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>
    /// Decides what a drag carries. StartDrag runs once the pointer has moved past the system
    /// drag threshold; leaving Effects at None or Data at null refuses the drag.
    /// </summary>
    public interface IDragSource
    {
        void StartDrag(DragInfo dragInfo);
    }
}
