/*
 * Draws the drop preview for a DraggedVideoItem as a green rectangle at the clip's display
 * position and width, as tall as the visual target; any other data or target draws nothing.
 */
namespace DraviDor.Controllers.EditorCtrl.DragDrop
{
	using GongSolutions.Wpf.DragDrop;
	using System.Windows;
	using System.Windows.Media;

	public class VideoDropAdorner : DropTargetAdorner
    {
		public VideoDropAdorner(UIElement adornedElement)
			: base(adornedElement)
		{
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			var target = this.DropInfo.VisualTarget as FrameworkElement;
			var data = this.DropInfo.Data as DraggedVideoItem;

			if ((target != null) && (data != null))
			{
				// With pps unset, both the position and the width are zero.
				drawingContext.DrawRectangle(
					new SolidColorBrush(Colors.Green),
                    null,
					new Rect(data.DisplayPosition, 0, data.DisplayWidth, target.ActualHeight));
			}
		}
	}
}
