using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using DraviDor.ReactiveModel;

namespace DraviDor.Model
{
	/// <summary>
	/// Text drawn as a path with em size 1, so in object space the text is one unit high and as
	/// wide as its measured string.
	/// </summary>
	public class TextObject : DrawingObject
	{
		public string Text { get; set; }
		public Value<string> FontFamily { get; private set; }

		public TextObject()
		{
			Text = "";
			FontFamily = new Value<string>(TitlesDefaults.DefaultFontFamily);
		}

		/// <summary>
		/// Width of the text before the caret, in object space.
		/// </summary>
		public double GetWidth(int caretPosition)
		{
			return MeasureString.Measure(Text.Substring(0, Math.Min(caretPosition, Text.Length)), FontFamily.Current, 1);
		}

		private Rect ObjectBounds()
		{
			return new Rect(0, 0, Math.Max(GetWidth(Text.Length), 0.5), 1);
		}

		/// <summary>
		/// Item1 tells whether the point is on the text; Item2 is the caret index nearest to it.
		/// </summary>
		public Tuple<bool, int> CaretHitTest(Point drawingPoint, int frame)
		{
			var matrix = GetKeyFrame(frame).GetMatrix();
			if (!matrix.HasInverse)
				return Tuple.Create(false, 0);
			matrix.Invert();
			var point = matrix.Transform(drawingPoint);
			if (!ObjectBounds().Contains(point))
				return Tuple.Create(false, 0);

			int caret = 0;
			double bestDistance = double.MaxValue;
			for (int i = 0; i <= Text.Length; i++)
			{
				double distance = Math.Abs(GetWidth(i) - point.X);
				if (distance < bestDistance)
				{
					bestDistance = distance;
					caret = i;
				}
			}
			return Tuple.Create(true, caret);
		}

		protected override bool HitTestObjectSpace(Point point)
		{
			return ObjectBounds().Contains(point);
		}

		public override Rect DrawingSpaceBounds(int frame)
		{
			return Rect.Transform(ObjectBounds(), GetKeyFrame(frame).GetMatrix());
		}

		public override IList<Point> Handles()
		{
			return new List<Point>();
		}

		public override void MoveHandle(int handleIndex, Vector offset)
		{
		}

		public override DrawingObject Copy()
		{
			var result = new TextObject { Text = Text };
			result.FontFamily.Current = FontFamily.Current;
			CopyMembers(result);
			return result;
		}
	}
}
