// Stands in for the drop description class of the ItemsControl drag-and-drop library.
using System;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>
    /// What the drop target sees on every drag-over and on the drop. A new one is made for each
    /// event; Effects starts at None and DropTargetAdorner at null.
    /// </summary>
    public class DropInfo
    {
        internal DropInfo(object data, Point position, int insertIndex, UIElement visualTarget)
        {
            Data = data;
            Position = position;
            InsertIndex = insertIndex;
            VisualTarget = visualTarget;
            Effects = DragDropEffects.None;
        }

        /// <summary>
        /// The DragInfo.Data of a drag started by this library, otherwise the raw IDataObject.
        /// </summary>
        public object Data { get; private set; }

        public DragDropEffects Effects { get; set; }

        /// <summary>
        /// The pointer position relative to VisualTarget.
        /// </summary>
        public Point Position { get; private set; }

        /// <summary>
        /// A type derived from DropTargetAdorner with a constructor taking the adorned UIElement,
        /// or null for no adorner.
        /// </summary>
        public Type DropTargetAdorner { get; set; }

        public UIElement VisualTarget { get; private set; }

        /// <summary>
        /// Where the data would go among the target's items: the index of the item under the
        /// pointer, one more when the pointer is on its second half, and the item count below the
        /// last item. The dragged item itself is counted.
        /// </summary>
        public int InsertIndex { get; private set; }
    }
}
