// Stands in for the drag description class of the ItemsControl drag-and-drop library.
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>
    /// What the drag source sees when a drag starts. SourceItem is the item under the pointer
    /// as the ItemsControl holds it: the data item for generated containers, or the container
    /// itself when elements were added to Items directly.
    /// </summary>
    public class DragInfo
    {
        internal DragInfo(object sourceItem, Point dragStartPosition, Point itemDragStartPosition, UIElement visualSource)
        {
            SourceItem = sourceItem;
            DragStartPosition = dragStartPosition;
            ItemDragStartPosition = itemDragStartPosition;
            VisualSource = visualSource;
            Effects = DragDropEffects.None;
        }

        public object SourceItem { get; private set; }

        /// <summary>
        /// The pointer position at mouse-down, relative to the item's container.
        /// </summary>
        public Point ItemDragStartPosition { get; private set; }

        public object Data { get; set; }

        public DragDropEffects Effects { get; set; }

        /// <summary>
        /// The pointer position at mouse-down, relative to the ItemsControl.
        /// </summary>
        internal Point DragStartPosition { get; private set; }

        internal UIElement VisualSource { get; private set; }
    }
}
