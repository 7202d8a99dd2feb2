/*
 * Callback that builds DragStartData from a non-null source item.
 */
using JetBrains.Annotations;

namespace DraviDor.ReactiveModelView
{
    public delegate DragStartData StartDragHandler([NotNull] object sourceItem);
}
