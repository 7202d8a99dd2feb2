/*
 * Draws a horizontal strip of equally wide frames, rendering only those in the visible region and
 * letting a caller-supplied RenderFunc paint each one. Width is set to frame width times frame
 * count so the surrounding scroll area can size itself, while OnRender asks VirtualScrollHelper
 * which part is shown. Each frame's pixels go into a shared System.Drawing bitmap and are copied
 * into a WriteableBitmap from WpfBitmapCache before drawing. Mouse and arrow-key input keep a set
 * of selected indices and a lastSelectedIndex anchor, and raise SelectedIndicesChanged.
 * DropHighlightIndex marks a gap between frames for drag and drop.
 */
using MvvmLib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Bitmap = System.Drawing.Bitmap;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;

namespace DraviDor.View2
{
    /// <summary>
    /// Draws frames on demand.
    /// </summary>
    public class LazyFrameList : Control
    {
        private int numFrames;
        private double frameWidth = 133;
        private HashSet<int> selectedIndices = new HashSet<int>();
        private int? dropHighlightIndex = null;
        /// <summary>
        /// Anchor for shift-click ranges and arrow-key moves. It can point past the last frame
        /// after NumFrames shrinks, which the key and mouse handlers check for.
        /// </summary>
        private int lastSelectedIndex = 0;

        /// <summary>
        /// One bitmap is reused for every frame and is recreated in OnRender only when the frame
        /// size changes.
        /// </summary>
        private Bitmap frameBmp;
        private WpfBitmapCache bmpCache = new WpfBitmapCache(PixelFormats.Bgr32);

        private VirtualScrollHelper scrollHelper;

        public int NumFrames
        {
            get { return numFrames; }
            set
            {
                numFrames = value;
                // Selected frames beyond the new count are dropped without raising
                // SelectedIndicesChanged. Example: {2, 5} with NumFrames set to 4 becomes {2}.
                selectedIndices.RemoveWhere(x => x >= numFrames);
                RefreshWidth();
            }
        }

        public double FrameWidth
        {
            get { return frameWidth; }
            set
            {
                frameWidth = value;
                RefreshWidth();
            }
        }

        public int? DropHighlightIndex
        {
            get { return dropHighlightIndex; }
            set
            {
                dropHighlightIndex = value;
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Action that should crop a bitmap to the given size and render on top of it.
        /// Supply a custom one to render different stuff.
        /// </summary>
        public Action<int, Bitmap> RenderFunc { get; set; }

        /// <summary>
        /// List of indices that are selected.
        /// </summary>
        public IEnumerable<int> SelectedIndices
        {
            // The setter replaces the whole selection and redraws, but it neither raises
            // SelectedIndicesChanged nor moves lastSelectedIndex. The getter returns the live
            // internal set, so a caller that needs a snapshot must copy it.
            set
            {
                selectedIndices.Clear();
                value.ForEach(x => selectedIndices.Add(x));
                InvalidateVisual();
            }
            get
            {
                return selectedIndices;
            }
        }

        public event EventHandler SelectedIndicesChanged;

        private void RefreshWidth()
        {
            // Width covers all frames, even though only the visible ones are drawn. Example: 10
            // frames of 133 give 1330.
            Width = frameWidth * numFrames;
            InvalidateVisual();
        }

        public LazyFrameList()
        {
            Focusable = true;
            scrollHelper = new VirtualScrollHelper(this);
        }

        /// <summary>
        /// Raises the event with null arguments, then scrolls the anchor frame into view if it is
        /// in range.
        /// </summary>
        protected void OnSelectedIndicesChanged()
        {
            if (SelectedIndicesChanged != null)
            {
                SelectedIndicesChanged(this, null);
            }
            if (lastSelectedIndex >= 0 && lastSelectedIndex < NumFrames)
            {
				BringIntoView(BoundsOfFrame(lastSelectedIndex));
            }
            InvalidateVisual();
        }

        public int GetClosestGap(double xOffset)
        {
            // Rounds to the nearest frame boundary, then clamps to 0..numFrames, so there are
            // numFrames + 1 gaps. Example with width 133: x = 150 gives 1.13 + 0.5, so gap 1; x =
            // 200 gives 1.50 + 0.5, so gap 2; any x past the end gives numFrames.
            int dropIndex = (int)((xOffset / frameWidth) + 0.5);
            return Math.Max(0, Math.Min(numFrames, dropIndex));
        }

        Rect BoundsOfFrame(int index)
        {
            return new Rect(index * FrameWidth, 0, FrameWidth, ActualHeight);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            // Up and Down are swallowed so they have no effect here.
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                e.Handled = true;
            }
            // Ctrl+A adds every frame but leaves the anchor where it was.
            if (e.Key == Key.A && (Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                for (int i = 0; i < NumFrames; i++)
                {
                    selectedIndices.Add(i);
                }
                OnSelectedIndicesChanged();
                e.Handled = true;
            }

            if (e.Key == Key.Left)
            {
                if (NumFrames > 0)
                {
                    if (lastSelectedIndex >= 0 && lastSelectedIndex < NumFrames)
                    {
                        int newIndex = lastSelectedIndex - 1;
                        // Clamping keeps the selection on frame 0 when Left is pressed on the
                        // first frame.
                        newIndex = Math.Max(0, Math.Min(NumFrames - 1, newIndex));
                        selectedIndices.Clear();
                        selectedIndices.Add(newIndex);
                        lastSelectedIndex = newIndex;
                        OnSelectedIndicesChanged();
                    }
                    else
                    {
                        // An anchor outside the range, as left by a shrunk frame count, restarts
                        // the selection at frame 0.
                        selectedIndices.Clear();
                        selectedIndices.Add(0);
                        lastSelectedIndex = 0;
                        OnSelectedIndicesChanged();
                    }
                }
                e.Handled = true;
            }
            else if (e.Key == Key.Right)
            {
                if (NumFrames > 0)
                {
                    if (lastSelectedIndex >= 0 && lastSelectedIndex < NumFrames)
                    {
                        int newIndex = lastSelectedIndex + 1;
                        newIndex = Math.Max(0, Math.Min(NumFrames - 1, newIndex));
                        selectedIndices.Clear();
                        selectedIndices.Add(newIndex);
                        lastSelectedIndex = newIndex;

                        Rect r = BoundsOfFrame(newIndex);

                        OnSelectedIndicesChanged();
                        BringIntoView(r);
                    }
                    else
                    {
                        selectedIndices.Clear();
                        selectedIndices.Add(0);
                        lastSelectedIndex = 0;
                        OnSelectedIndicesChanged();
                    }
                }
                // The arrow is consumed even when there are no frames.
                e.Handled = true;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Focus is taken so that arrow keys and Ctrl+A reach this control; the click is then
            // marked handled.
            Focus();
            e.Handled = true;

            if (numFrames <= 0)
                return;

            Point p = e.GetPosition(this);

            // Integer division picks the frame under the pointer, so x = 300 with width 133 is
            // frame 2. A click to the right of the last frame selects nothing.
            int index = (int)(p.X / frameWidth);
            if (index < numFrames)
            {
                if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
                {
                    // Multiple selection
                    int rangeStart = Math.Min(index, lastSelectedIndex);
                    // Shift only adds the range between anchor and click and never deselects. The
                    // anchor moves to the click, and the event fires only if something was added.
                    // A stale anchor past the last frame is limited to the last frame.
                    int rangeEnd = Math.Min(Math.Max(index, lastSelectedIndex), numFrames - 1);
                    bool changed = false;
                    for (int i = rangeStart; i <= rangeEnd; i++)
                    {
                        if (!selectedIndices.Contains(i))
                        {
                            selectedIndices.Add(i);
                            changed = true;
                        }
                    }
                    lastSelectedIndex = index;
                    if (changed)
                    {
                        OnSelectedIndicesChanged();
                    }
                }
                else if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
                {
                    // Toggle selection
                    if (selectedIndices.Contains(index))
                    {
                        selectedIndices.Remove(index);
                        lastSelectedIndex = index;
                        OnSelectedIndicesChanged();
                    }
                    else
                    {
                        selectedIndices.Add(index);
                        lastSelectedIndex = index;
                        OnSelectedIndicesChanged();
                    }
                }
                else
                {
                    // Single selection unless we clicked on something already selected
                    if (!selectedIndices.Contains(index))
                    {
                        // A click on a frame that is already selected keeps the whole selection,
                        // so a drag started from it carries every selected frame.
                        selectedIndices.Clear();
                        selectedIndices.Add(index);
                        lastSelectedIndex = index;
                        OnSelectedIndicesChanged();
                    }
                }
            }
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Begins a new pass of the cache before bitmaps are taken from it below.
            bmpCache.StartFrame();

            int height = (int)ActualHeight;
            int width = (int)FrameWidth;

            if (frameBmp == null ||
                frameBmp.Width != width ||
                frameBmp.Height != height)
            {
                if (frameBmp != null) frameBmp.Dispose();
                // Format32bppRgb has the same four-byte pixel layout as the cache's Bgr32 bitmaps,
                // so CopyPixels can copy raw memory between them.
                frameBmp = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            }

            Rect visible = scrollHelper.GetVisibleRegion();
            if (visible.IsEmpty)
                return;

            int start = (int)(visible.Left / frameWidth);
            // Only frames overlapping the visible region are drawn. One extra frame covers a
            // partly shown frame at the right edge, and numFrames - 1 caps the last index.
            // Example: width 133 and visible x 140..500 give frames 1 to 4. With zero frames, end
            // is -1 and nothing is drawn.
            int end = Math.Min((int)(visible.Right / frameWidth) + 1, numFrames - 1);

            double borderRectThickness = 0.5;
            Pen borderRect = new Pen(new SolidColorBrush(Color.FromRgb(40, 40, 40)), 1.0);

            double selectedBorderThickness = 4.0;
            Pen selectedBorderRect = new Pen(new SolidColorBrush(Color.FromRgb(255, 212, 86)), selectedBorderThickness);

            for (int i = start; i <= end; i++)
            {
                Rect bounds = new Rect(frameWidth * i, 0, frameWidth, height);

                if (RenderFunc != null)
                {
                    // RenderFunc paints frame i into the shared bitmap, which is copied out at
                    // once because the next pass of the loop overwrites it.
                    RenderFunc(i, frameBmp);
                    WriteableBitmap bmp = bmpCache.Alloc(width, height);
                    CopyPixels(frameBmp, bmp);
                    drawingContext.DrawImage(bmp, bounds);
                }

                if (selectedIndices.Contains(i))
                {
                    // The 4-pixel selection border is inset by half its width so it stays inside
                    // the frame. The 1-pixel dark border is then inset by 3.5 to sit just inside
                    // the yellow one.
                    drawingContext.DrawRectangle(null, selectedBorderRect, Rect.Inflate(bounds, -selectedBorderThickness / 2, -selectedBorderThickness / 2));
                    drawingContext.DrawRectangle(null, borderRect, Rect.Inflate(bounds, -selectedBorderThickness + borderRectThickness, -selectedBorderThickness + borderRectThickness));
                }
                else
                {
                    drawingContext.DrawRectangle(null, borderRect, Rect.Inflate(bounds, -borderRectThickness / 2, -borderRectThickness / 2));
                }
            }

            if (dropHighlightIndex.HasValue)
            {
                // The gap line is drawn on the left edge of frame dropHighlightIndex. Example: gap
                // 2 is at x = 266 with width 133.
                double x = dropHighlightIndex.Value * frameWidth;
                Pen dropHighlightPen = new Pen(new SolidColorBrush(Color.FromRgb(255, 228, 134)), 6.0);
                drawingContext.DrawLine(dropHighlightPen, new Point(x, 0), new Point(x, height));
            }
        }

        static void CopyPixels(Bitmap source, WriteableBitmap target)
        {
            System.Drawing.Imaging.BitmapData sourceData = source.LockBits(
                new System.Drawing.Rectangle(0, 0, source.Width, source.Height),
                System.Drawing.Imaging.ImageLockMode.ReadOnly,
                source.PixelFormat);
            target.Lock();

            // Copies Stride × Height bytes into the back buffer. This needs the WriteableBitmap to
            // have the same row stride, width × 4 bytes for both 32-bit formats.
            NativeMethods.CopyMemory(target.BackBuffer, sourceData.Scan0, (uint)(sourceData.Stride * sourceData.Height));
            // The dirty rectangle is added while the bitmap is locked so that WPF shows the new
            // pixels after Unlock.
            target.AddDirtyRect(new Int32Rect(0, 0, source.Width, source.Height));

            target.Unlock();
            source.UnlockBits(sourceData);
        }

        static class NativeMethods
        {
            /// <summary>
            /// RtlMoveMemory copies Length bytes from Source to Destination.
            /// </summary>
            [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
            public static extern void CopyMemory(IntPtr Destination, IntPtr Source, [MarshalAs(UnmanagedType.U4)] uint Length);
        }
    }
}
