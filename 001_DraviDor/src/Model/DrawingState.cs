/*
 * Holds the drawing editor's shared reactive state: the current mask and drawing tools, the
 * selected objects and signals for changes. CopyDrawingObjects puts copies of the selection on the
 * app clipboard.
 */
using System.Collections.Generic;
using System.Reactive.Subjects;
using DraviDor.ReactiveModel;
using System.Linq;

namespace DraviDor.Model
{
	//Defines the editable state of a Drawing 
	public class DrawingState
	{
		/// <summary>
		/// BehaviorSubjects start at Select and give the current tool to each new subscriber.
		/// </summary>
		public readonly BehaviorSubject<MaskEditTool> ChangeMaskEditTool = new BehaviorSubject<MaskEditTool>(MaskEditTool.Select);
		public readonly BehaviorSubject<DrawingMode> ChangeDrawingEditTool = new BehaviorSubject<DrawingMode>(DrawingMode.Select);
        public readonly Subject<bool> DrawingGroupsChanged = new Subject<bool>();

		public readonly Value<IEnumerable<DrawingObject>> SelectedDrawingObjects = new Value<IEnumerable<DrawingObject>>(Enumerable.Empty<DrawingObject>());
		readonly public Subject<IEnumerable<DrawingObject>> ChangeSelection = new Subject<IEnumerable<DrawingObject>>();

		public void CopyDrawingObjects(int frame)
		{
			var selection = SelectedDrawingObjects.Current;
			if (!selection.Any())
			{
				// With nothing selected, the clipboard is left untouched.
				return;
			}

			//copy objects:
			var newDrawingObjects = selection
				.Select(x => x.Copy())
				.ToList();

			//trim to current frame:
			foreach(var drawingObject in newDrawingObjects)
			{
				// Each copy keeps only its pose at the given frame, stored as the single key at 0,
				// so what is copied carries no animation.
				var keyFrame = drawingObject.GetKeyFrame(frame);
				drawingObject.KeyFrames.Clear();
				drawingObject.KeyFrames[0] = keyFrame;
			}

			//set clipboard:
			AppInternalClipboard.Data = newDrawingObjects;
		}
	}
}
