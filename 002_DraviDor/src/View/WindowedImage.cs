/*
 * Draws an image supplied in pages by an IPagedImageProvider, scaling the whole source to fit the
 * control and rendering only the pages that overlap the visible region. For each such page, the
 * provider fills one reusable GDI+ bitmap, whose pixels are then copied into a cached WPF bitmap
 * and drawn at the page position shifted by Offset. A change to Source, page size or Offset, or
 * the provider's InvalidateImage event, only requests a new render.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;

using MvvmLib;
using DraviDor.View2;

namespace DraviDor.View
{
    public class WindowedImage : Control
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
            "Source",
            typeof(IPagedImageProvider),
            typeof(WindowedImage),
            new UIPropertyMetadata((sender, e) => ((WindowedImage)sender).SourceChanged((IPagedImageProvider)e.OldValue)));

        public IPagedImageProvider Source
        {
            get { return (IPagedImageProvider)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }


        /// <summary>
        /// Page size is in source pixels and defaults to 256; changing either dimension rebuilds
        /// the shared page bitmap.
        /// </summary>
        public static readonly DependencyProperty PageWidthProperty = DependencyProperty.Register(
            "PageWidth",
            typeof(int),
            typeof(WindowedImage),
            new UIPropertyMetadata(256, (sender, e) => ((WindowedImage)sender).PageSizeChanged()));

        public int PageWidth
        {
            get { return (int)GetValue(PageWidthProperty); }
            set { SetValue(PageWidthProperty, value); }
        }


        public static readonly DependencyProperty PageHeightProperty = DependencyProperty.Register(
            "PageHeight",
            typeof(int),
            typeof(WindowedImage),
            new UIPropertyMetadata(256, (sender, e) => ((WindowedImage)sender).PageSizeChanged()));

        public int PageHeight
        {
            get { return (int)GetValue(PageHeightProperty); }
            set { SetValue(PageHeightProperty, value); }
        }


        public static readonly DependencyProperty OffsetProperty = DependencyProperty.Register(
            "Offset",
            typeof(Vector),
            typeof(WindowedImage),
            new UIPropertyMetadata(new Vector(0, 0), (sender, e) => ((WindowedImage)sender).OffsetChanged()));

        public Vector Offset
        {
            get { return (Vector)GetValue(OffsetProperty); }
            set { SetValue(OffsetProperty, value); }
        }


        WpfBitmapCache bmpCache = new WpfBitmapCache(PixelFormats.Bgra32);

        /// <summary>
        /// One page bitmap is reused for every page in a render: each fill is copied into its own
        /// cache bitmap before the next page overwrites it.
        /// </summary>
        Bitmap pageBmp;

        public WindowedImage()
        {
            virtualScrollHelper = new VirtualScrollHelper(this);
            // Called here so pageBmp exists before the first render, even if the page size is
            // never set.
            PageSizeChanged();
        }

        MvvmLib.VirtualScrollHelper virtualScrollHelper;

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // A missing or zero-sized source would give an invalid scale, so rendering stops here.
            if (Source == null || Source.SourceWidth <= 0 || Source.SourceHeight <= 0)
                return;

            Rect region = virtualScrollHelper.GetVisibleRegion();
            if (region.IsEmpty)
                return;

            ScaleTransform scale = new ScaleTransform(1, 1);

            //Scale image to fit the bounds of this control
            scale = new ScaleTransform(ActualWidth / Source.SourceWidth, ActualHeight / Source.SourceHeight);
            drawingContext.PushTransform(scale);

            // Converts the visible region from control units to source pixels by undoing the
            // scale: with a 512-wide control and a 1024-wide source, ScaleX is 0.5, and a visible
            // span of 100 becomes 200.
            region.Scale(1 / scale.ScaleX, 1 / scale.ScaleY);
            // Subtracting Offset moves the region into unshifted image coordinates, and the page
            // rectangles get Offset added back when drawn, so the two stay consistent.
            region.Offset(-Offset);
            
            bmpCache.StartFrame();
            foreach (Tuple<int, int> pageId in PagesForRegion(region))
            {
                int x = pageId.Item1 * PageWidth;
                int y = pageId.Item2 * PageHeight;
                Source.FillPage(pageBmp, x, y);

                WriteableBitmap frameBmp = bmpCache.Alloc(PageWidth, PageHeight);
                CopyPixels(pageBmp, frameBmp);

                Rect pageRegion = new Rect(x, y, PageWidth, PageHeight);
                // The page is drawn inside the pushed scale transform, so its rectangle is in
                // source pixels, and the Pop after the loop removes that transform.
                pageRegion.Offset(Offset);

                drawingContext.DrawImage(frameBmp, pageRegion);
            }
            drawingContext.Pop();
        }

        static class NativeMethods
        {
            [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
            public static extern void CopyMemory(IntPtr Destination, IntPtr Source, uint Length);
        }

        private static void CopyPixels(Bitmap source, WriteableBitmap target)
        {
            BitmapData sourceData = source.LockBits(new System.Drawing.Rectangle(0, 0, source.Width, source.Height), ImageLockMode.ReadOnly, source.PixelFormat);
            target.Lock();
            // Copies Stride × Height bytes in one block, which relies on the target back buffer
            // being at least that large and having the same stride; both bitmaps here are
            // PageWidth × PageHeight at 32 bits per pixel.
            NativeMethods.CopyMemory(target.BackBuffer, sourceData.Scan0, (uint)(sourceData.Stride * sourceData.Height));
            target.AddDirtyRect(new Int32Rect(0, 0, source.Width, source.Height));
            target.Unlock();

            source.UnlockBits(sourceData);
        }

        /// <summary>
        /// Yields page column and row pairs that cover the region, inclusive at both ends: with
        /// 256-pixel pages, X from 300 to 700 gives columns 1 to 2.
        /// </summary>
        private IEnumerable<Tuple<int, int>> PagesForRegion(Rect region)
        {
            int left = (int)region.X / PageWidth;
            int right = (int)region.Right / PageWidth;
            int top = (int)region.Y / PageHeight;
            int bottom = (int)region.Bottom / PageHeight;

            for (int y = top; y <= bottom; y++)
                for (int x = left; x <= right; x++)
                    yield return new Tuple<int, int>(x, y);
        }

        /// <summary>
        /// Moves the InvalidateImage handler from the old source to the new one, so only the
        /// current source can trigger redraws.
        /// </summary>
        private void SourceChanged(IPagedImageProvider oldSource)
        {
            if (oldSource != null)
                oldSource.InvalidateImage -= Source_InvalidateImage;

            if (Source != null)
                Source.InvalidateImage += Source_InvalidateImage;

            InvalidateVisual();
        }

        private void Source_InvalidateImage(object sender, EventArgs e)
        {
            InvalidateVisual();
        }

        private void PageSizeChanged()
        {
            pageBmp = new Bitmap(PageWidth, PageHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            InvalidateVisual();
        }

        private void OffsetChanged()
        {
            InvalidateVisual();
        }
    }
}
