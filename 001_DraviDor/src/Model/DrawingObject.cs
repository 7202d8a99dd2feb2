/*
 * Base class for drawn shapes animated by key frames stored in a dictionary sorted by frame
 * number. GetKeyFrame holds the first or last pose outside the keyed range and interpolates
 * linearly between the two nearest keys inside it. HitTest maps a point into object space through
 * the inverse of that frame's matrix, so subclasses test only against their untransformed shape.
 * Setting FrameSpan bakes in the pose at the new end frame and then drops keys beyond the span.
 * Subclasses supply Copy, and they use CopyMembers to carry over the shared state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using DraviDor.ReactiveModel;

namespace DraviDor.Model
{
    public abstract class DrawingObject
    {
        private int frameSpan = 0;
        /// <summary>
        /// Sorting lets GetKeyFrame take the earliest and latest keys with First and Last.
        /// </summary>
        private SortedDictionary<int, DrawingKeyFrame> keyFrames = new SortedDictionary<int, DrawingKeyFrame>();
        public SortedDictionary<int, DrawingKeyFrame> KeyFrames { get { return keyFrames; } }

        public Value<bool> HasLine { get; set; }
        public Value<double> LineWidth { get; set; }
        public Value<Color> LineColor { get; set; }
        public Value<FillType> FillType { get; set; }
        public Value<Color> FillColor { get; set; }
        public Value<ProjectResource> ImageResource { get; set; }

        public int StartFrame { get; set; }
        public int FrameSpan
        {
            get
            {
                return frameSpan;
            }
            set
            {
				// When the span shrinks, the pose at the new last frame is stored as a key before
				// later keys go, so the animation still ends where it showed. Example: StartFrame
				// 10 and a span going from 20 to 5 store the pose at frame 14, then remove keys at
				// 15 and above.
				if (value < frameSpan)
				{
					keyFrames[StartFrame + value - 1] = GetKeyFrame(StartFrame + value - 1);
				}

                frameSpan = value;

                keyFrames.Where(x => x.Key - StartFrame >= FrameSpan).ToList().ForEach(x => keyFrames.Remove(x.Key));
            }
        }

        public DrawingObject()
        {
            HasLine = new Value<bool>(true);
            LineWidth = new Value<double>(2.0);
            LineColor = new Value<Color>(Colors.Black);
            FillType = new Value<FillType>(DraviDor.Model.FillType.Color);
            FillColor = new Value<Color>(Colors.White);
            ImageResource = new Value<ProjectResource>(null);

            // Going from 0 to 1 bakes no key, because the span grows.
            FrameSpan = 1;
        }

        protected virtual void CopyMembers(DrawingObject result)
        {
            // The copy gets its own dictionary, so adding or removing keys on it leaves the
            // source's keys as they were.
            result.keyFrames = new SortedDictionary<int, DrawingKeyFrame>();
            foreach (var pair in keyFrames)
            {
                result.keyFrames.Add(pair.Key, pair.Value);
            }
            result.StartFrame = StartFrame;
            result.frameSpan = frameSpan;
            // Only the Current values are copied into the Value objects made by the copy's
            // constructor, so the two objects don't share Value instances.
            result.HasLine.Current = HasLine.Current;
            result.LineColor.Current = LineColor.Current;
            result.LineWidth.Current = LineWidth.Current;
            result.FillType.Current = FillType.Current;
            result.FillColor.Current = FillColor.Current;
            result.ImageResource.Current = ImageResource.Current;
        }

        public abstract DrawingObject Copy();

        public DrawingKeyFrame GetKeyFrame(int frame) // Return interpolated key frame at specified frame
        {
			// With no keys the identity key frame is returned, and with one key that key holds for
			// every frame.
			if (keyFrames.Count == 0)
			{
				return DrawingKeyFrame.Identity;
			}
			else if (keyFrames.Count == 1)
			{
				return keyFrames.First().Value;
			}
			else if (frame <= keyFrames.First().Key)
			{
				return keyFrames.First().Value;
			}
			else if (frame >= keyFrames.Last().Key)
			{
				return keyFrames.Last().Value;
			}
			else if (keyFrames.ContainsKey(frame))
			{
				return keyFrames[frame];
			}
			else
			{
				// The earlier branches ensure there is a key on each side of the frame, so p0 and
				// p1 exist and the divisor is above zero. Example: keys at 10 and 20 with frame 15
				// give t = 5 / 10 = 0.5.
				var p0 = LinqExtensions.Max(keyFrames.Where(x => x.Key <= frame), x => x.Key);
				var p1 = LinqExtensions.Min(keyFrames.Where(x => x.Key > frame), x => x.Key);

				double t = (double)(frame - p0.Key) / (p1.Key - p0.Key);
				return DrawingKeyFrame.Interpolate(p0.Value, p1.Value, t);
			}
        }

        public bool ShowOnFrame(int frame)
        {
			if (frame < StartFrame)
			{
				return false;
			}
			// Shown from StartFrame through StartFrame + FrameSpan - 1; start 5 with span 3 shows
			// on frames 5, 6 and 7.
			return frame - StartFrame < FrameSpan;
        }
        public bool HitTest(Point drawingSpacePoint, int frame)
        {
            var matrix = GetKeyFrame(frame).GetMatrix();
            matrix.Invert();
            var hitPoint = Point.Multiply(drawingSpacePoint, matrix);
            return HitTestObjectSpace(hitPoint);
        }
        protected abstract bool HitTestObjectSpace(Point point);
        public abstract Rect DrawingSpaceBounds(int frame);

        public abstract IList<Point> Handles();
        public abstract void MoveHandle(int handleIndex, Vector offset);

        public static DrawingObject BackgroundImageFromResource(ProjectResource imageResource)
        {
			var result = PathObject.CreateRectangle();

			// The key is set before FrameSpan so the span change keeps it, and the int.MaxValue
			// span makes the background show on every frame from StartFrame on.
			result.KeyFrames[0] = new DrawingKeyFrame(new Vector(-1.33, -1.0), new Vector(2.67, 2.0), 0, 0);
			result.FrameSpan = int.MaxValue;
            result.ImageResource.Current = imageResource;
            result.FillType.Current = DraviDor.Model.FillType.Image;
            result.HasLine.Current = false;
            return result;
        }
    }
}
