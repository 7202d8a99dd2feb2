/*
 * A track of drawing objects together with the groups they belong to, and a length in frames that
 * sets the track's minimum duration. RootGroupOf and ObjectsGroupedWith resolve an object to the
 * first group containing it, or to itself when it is in no group.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using DraviDor.ReactiveModel;

namespace DraviDor.Model
{
	public class DrawingTrack : Track
	{
		ObservableCollection<DrawingObject> objects = new ObservableCollection<DrawingObject>();
		public ObservableCollection<DrawingObject> Objects { get { return objects; } }

		public List<DrawingGroup> Groups { get; private set; }

		public Value<int> Length { get; set; }

		IDisposable lengthSubscription = null;

		public DrawingTrack(int id) : base(id)
		{
			Groups = new List<DrawingGroup>();

			Length = new Value<int>(ApplicationDefaults.DefaultDrawingTrackLength);
		}

        public override TimeSpan GetMinimumDuration(double fps, double frameMultiplier)
        {
			// Example: 48 frames at 24 fps with a multiplier of 1 give 2 seconds.
			return TimeSpan.FromSeconds((Length.Current / fps) * frameMultiplier);
        }

		public DrawingGroup RootGroupOf(DrawingObject drawingObject)
		{
			// Groups are searched in list order and the first one whose AllObjects contains the
			// object is returned; null when none does.
			foreach(var group in Groups)
			{
				if(group.AllObjects().Contains(drawingObject))
				{
					return group;
				}
			}
			return null;
		}

		public IEnumerable<DrawingObject> ObjectsGroupedWith(DrawingObject drawingObject)
		{
			var rootGroup = RootGroupOf(drawingObject);
			if(rootGroup == null)
			{
				// An object in no group counts as grouped with just itself.
				return Enumerable.Repeat(drawingObject, 1);
			}
			else
			{
				return rootGroup.AllObjects();
			}
		}
	}
}
