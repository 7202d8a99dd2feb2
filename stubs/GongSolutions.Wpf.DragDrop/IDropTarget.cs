// Stands in for the drop target interface of the ItemsControl drag-and-drop library.
namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>
    /// DragOver runs on every enter and move over the target and sets Effects and the adorner
    /// type; Drop runs only when DragOver accepted the data.
    /// </summary>
    public interface IDropTarget
    {
        void DragOver(DropInfo dropInfo);

        void Drop(DropInfo dropInfo);
    }
}
