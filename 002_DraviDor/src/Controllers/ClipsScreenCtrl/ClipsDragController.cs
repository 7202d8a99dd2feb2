/*
 * Reorders clips by drag and drop within the clips list. `DragOver` accepts only clip thumbnails
 * and shows an insert marker. `Drop` moves the clip with a remove command and an insert command,
 * grouped in one command-buffer block.
 */
namespace DraviDor.Controllers.ClipsScreenCtrl {
    using GongSolutions.Wpf.DragDrop;
    using Model;
    using ViewModel;
    using System.Windows;

    public class ClipsDragController : IDropTarget {
        Project project;

        public ClipsDragController(Project project) {
            this.project = project;
        }

        public void DragOver(DropInfo dropInfo) {
            if (dropInfo.Data is ClipThumbViewModel) {
                dropInfo.Effects = DragDropEffects.Move;
                dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
            }
            else {
                dropInfo.Effects = DragDropEffects.None;
            }
        }

        public void Drop(DropInfo dropInfo) {
            var data = (ClipThumbViewModel)dropInfo.Data;

            var oldIndex = project.Clips.IndexOf(data.Clip);
            var newIndex = dropInfo.InsertIndex;

            // `InsertIndex` counts gaps before the clip is removed, so the old index or the one
            // after it leaves the order unchanged. For example, a clip at 1 dropped at gap 4 is
            // inserted at 3 once its removal has shifted the later items.
            if (newIndex != oldIndex && newIndex != oldIndex + 1) {
                if (newIndex > oldIndex) {
                    newIndex--;
                }

                project.CommandBuffer.BeginBlock();

                // The undo inserts at the remembered `oldIndex`. Undoing the insert first removes
                // the clip again, so this restores the original order.
                project.CommandBuffer.Apply(new DelegateCommand(
                    () => project.Clips.Remove(data.Clip),
                    () => project.Clips.Insert(oldIndex, data.Clip)
                ));

                project.CommandBuffer.Apply(new DelegateCommand(
                    () => project.Clips.Insert(newIndex, data.Clip),
                    () => project.Clips.Remove(data.Clip)
                ));

                project.CommandBuffer.EndBlock();
            }
        }
    }
}
