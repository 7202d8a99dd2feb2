using System.Collections.Generic;
using System.Linq;

namespace DraviDor.Model
{
	public class DrawingGroup
	{
		public List<DrawingObject> DrawingObjects { get; private set; }
		public List<DrawingGroup> Groups { get; private set; }

		public DrawingGroup()
		{
			DrawingObjects = new List<DrawingObject>();
			Groups = new List<DrawingGroup>();
		}

		/// <summary>
		/// The group's own objects and those of every nested group.
		/// </summary>
		public IEnumerable<DrawingObject> AllObjects()
		{
			return DrawingObjects.Concat(Groups.SelectMany(x => x.AllObjects()));
		}
	}
}
