/*
 * Keeps up to 300 rendered thumbnails keyed by clip, track, frame index and bitmap size. On a hit,
 * Render copies the cached bitmap into the caller's buffer; otherwise it renders over checkers and
 * stores a clone at the front. Lookups scan the list linearly, and the Invalidate methods dispose
 * and drop matching entries.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using DraviDor.Rendering;

namespace DraviDor.Model {
	public class MemoizingThumbRenderer {
		RenderController renderController;
		/// <summary>
		/// Owns each stored bitmap and disposes it when its entry leaves. New entries go to the
		/// front and are never moved on a hit, so eviction from the back goes by insertion age.
		/// </summary>
		LinkedList<Tuple<Clip, Track, int, Bitmap>> cache = new LinkedList<Tuple<Clip, Track, int, Bitmap>>();

		public MemoizingThumbRenderer(RenderController renderController)
		{
			this.renderController = renderController;
		}

		LinkedListNode<Tuple<Clip, Track, int, Bitmap>> GetItem(Clip clip, Track track, int frameIndex, int width, int height)
		{
			for (var item = cache.First; item != null; item = item.Next) {
				// Size is part of the key, so the same frame at another size is a miss.
				if (item.Value.Item1 == clip && item.Value.Item2 == track && item.Value.Item3 == frameIndex && item.Value.Item4.Width == width && item.Value.Item4.Height == height)
					return item;
			}
			return null;
		}

		IEnumerable<LinkedListNode<Tuple<Clip, Track, int, Bitmap>>> ItemsForFrame(Clip clip, Track track, int frameIndex)
		{
			for (var node = cache.First; node != null; node = node.Next) {
				if (node.Value.Item1 == clip &&
					node.Value.Item2 == track &&
					node.Value.Item3 == frameIndex)
				{
					yield return node;
				}
			}
		}

		IEnumerable<LinkedListNode<Tuple<Clip, Track, int, Bitmap>>> ItemsForTrack(Track track)
		{
			for (var node = cache.First; node != null; node = node.Next) {
				if (node.Value.Item2 == track)
				{
					yield return node;
				}
			}
		}

		public void Invalidate(Clip clip, Track track, int frameIndex)
		{
			ItemsForFrame(clip, track, frameIndex)
				.ToList()
				.ForEach(x => { x.Value.Item4.Dispose(); cache.Remove(x); });
		}

		public void InvalidateTrack(Track track)
		{
			ItemsForTrack(track)
				.ToList()
				.ForEach(x => { x.Value.Item4.Dispose(); cache.Remove(x); });
		}

		public void Render(Project project, Clip clip, Track track, int frameIndex, Bitmap buffer)
		{
			var item = GetItem(clip, track, frameIndex, buffer.Width, buffer.Height);
			if (item != null) {
				CopyPixels(item.Value.Item4, buffer);
			}
			else {
				renderController.RenderTrackFrameOverCheckers(buffer, project, clip, track, frameIndex);

				// A clone is stored so the cache keeps its own copy, separate from the caller's
				// buffer.
				var thumb = (Bitmap)buffer.Clone();
				cache.AddFirst(Tuple.Create(clip, track, frameIndex, thumb));

				while (cache.Count > 300) {
					cache.Last.Value.Item4.Dispose();
					cache.RemoveLast();
				}
			}
		}

		private static class NativeMethods
		{
			[DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory", SetLastError = false)]
			public static extern void CopyMemory(IntPtr Destination, IntPtr Source, uint Length);
		}

		static void CopyPixels(Bitmap source, Bitmap target)
		{
			if (source.PixelFormat != target.PixelFormat)
				throw new ArgumentException("Source and target must have the same pixel format");
			if (source.Width != target.Width || source.Height != target.Height)
				throw new ArgumentException("Source and target must have the same dimensions");

			var srcData = source.LockBits(
				new Rectangle(0, 0, source.Width, source.Height),
				ImageLockMode.ReadOnly,
				source.PixelFormat);

			var dstData = target.LockBits(
				new Rectangle(0, 0, target.Width, target.Height),
				ImageLockMode.WriteOnly,
				target.PixelFormat);

			// One block copy of Stride times Height bytes, which relies on the checks above that
			// both bitmaps share format and size.
			NativeMethods.CopyMemory(dstData.Scan0, srcData.Scan0, (uint)(srcData.Stride * srcData.Height));

			target.UnlockBits(dstData);
			source.UnlockBits(srcData);
		}
	}
}
