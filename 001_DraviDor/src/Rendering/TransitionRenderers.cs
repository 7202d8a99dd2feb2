/*
 * Composites two frames into a render target for a transition at progress t. Each method wraps its
 * drawing in Begin and End and draws frame1 over the whole target, then frame2 on top: faded by t,
 * or as a strip covering the fraction t.
 */
using Drawing2D;
using DraviDor.Model;
using System.Windows;

namespace DraviDor.Rendering
{
    public static class TransitionRenderers
    {
        public static void RenderCrossfade(IRenderTarget rt, IBitmap frame1, IBitmap frame2, double t)
        {
            rt.Begin();

            rt.DrawRectangle(new Rect(0,0,rt.PixelWidth,rt.PixelHeight), new TextureBrush(frame1));
            rt.DrawRectangle(new Rect(0, 0, rt.PixelWidth, rt.PixelHeight), new TextureBrush(frame2)
            {
                Alpha = t
            });

            rt.End();
        }

        public static void RenderWipeLeftToRight(IRenderTarget rt, IBitmap frame1, IBitmap frame2, double t)
        {
            rt.Begin();

            rt.DrawRectangle(new Rect(0, 0, rt.PixelWidth, rt.PixelHeight), new TextureBrush(frame1));
            // The left fraction t of frame2 covers the same fraction of the target: at t = 0.25 on
            // 1920 pixels, x runs from 0 to 480.
            rt.DrawRectangle(new Rect(0, 0, rt.PixelWidth*t, rt.PixelHeight), new TextureBrush(frame2)
            {
                SourceRect = new Rect(0, 0, frame2.Width*t, frame2.Height)
            });

            rt.End();
        }

        public static void RenderWipeRightToLeft(IRenderTarget rt, IBitmap frame1, IBitmap frame2, double t)
        {
            rt.Begin();

            rt.DrawRectangle(new Rect(0, 0, rt.PixelWidth, rt.PixelHeight), new TextureBrush(frame1));
            // The strip is anchored to the right edge: at t = 0.25 on 1920 pixels it starts at x =
            // 1440.
            rt.DrawRectangle(new Rect(rt.PixelWidth*(1-t), 0, rt.PixelWidth*t, rt.PixelHeight), new TextureBrush(frame2)
            {
                SourceRect = new Rect(frame2.Width*(1-t), 0, frame2.Width*t, frame2.Height)
            });

            rt.End();
        }
    }
}
