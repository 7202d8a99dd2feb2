/*
 * Draws a titles track's visible titles onto a render target for one frame. Render turns the frame
 * into a time span, keeps the title clips whose start and end times enclose it, joins each kind
 * with its own table, and passes the rows to one of two drawing routines. Each routine takes a
 * GDI+ bitmap sized to the target from the shared pool, clears it and draws the text, copies it
 * into a factory bitmap, fills the whole target through a texture brush over that copy, then frees
 * both bitmaps. Fonts fall back through the family's available styles, then to generic sans serif.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using DraviDor.Model;
using Drawing2D;
using Relational2;

namespace DraviDor.Rendering.TrackRenderers
{
    public class TitlesTrackRenderer : IDisposable
    {
        private IRenderFactory factory;
        /// <summary>
        /// Bitmaps are keyed by target pixel size; each routine allocates one per call and frees it
        /// at the end, so same-sized frames can reuse them.
        /// </summary>
        private LRUPool<BufferSizeKey, Bitmap> gdiBitmapPool;

        public TitlesTrackRenderer(IRenderFactory factory, LRUPool<BufferSizeKey, Bitmap> gdiBitmapPool)
        {
            this.factory = factory;
            this.gdiBitmapPool = gdiBitmapPool;
        }
        public void Dispose()
        {
        }

        /// <summary>
        /// Returns the requested style if the family has it, else the first available of Regular,
        /// Bold, Italic, Underline, Strikeout in that order, or null if none; callers then use
        /// generic sans serif.
        /// </summary>
        private static FontStyle? GetValidStyle(FontFamily family, FontStyle style)
        {
            if(family.IsStyleAvailable(style))return style;
            FontStyle[] order = new FontStyle[]{
                FontStyle.Regular, FontStyle.Bold, FontStyle.Italic,
                FontStyle.Underline, FontStyle.Strikeout
            };
            foreach(var st in order)
                if(family.IsStyleAvailable(st))return st;
            return null;
        }



        public void Render(IRenderTarget target, Project project, Clip clip, MyTitlesTrack titlesTrack, int frame)
        {
            TimeSpan clipOffset = clip.DurationOfFrames(frame);

            // The interval is half-open, so a title ending exactly when another starts is not
            // drawn alongside it on that frame.
            var visibleClips = from tuple in TitlesFunctions.EndTimes(titlesTrack, project).Join(titlesTrack.Clips)
                               where clipOffset >= tuple.startTime &&
                             clipOffset < tuple.endTime
                               select tuple;

            // Scroll-up, centered and subtitle titles are drawn in that order, each over the whole
            // target, so later kinds land on top of earlier ones.
            foreach(RTuple tuple in visibleClips.Where(x => x.type == TitlesClipType.ScrollUp)
                                 .Join(titlesTrack.ScrollUpTable).Tuples)
            {
                RenderScrollUp(target, project, clip, tuple, frame);
            }

            foreach(RTuple tuple in visibleClips.Where(x => x.type == TitlesClipType.Centered)
                                 .Join(titlesTrack.CenteredTable).Tuples)
            {
                RenderCentered(target, project, clip, tuple, frame, true, StringAlignment.Center);
            }

            foreach(RTuple tuple in visibleClips.Where(x => x.type == TitlesClipType.Subtitles)
                                 .Join(titlesTrack.SubtitlesTable).Tuples)
            {
                // Subtitles skip the fade and sit at the bottom edge (Far) instead of the vertical
                // centre.
                RenderCentered(target, project, clip, tuple, frame, false, StringAlignment.Far);
            }
        }

        /// <summary>
        /// lineHeight is passed straight to the Font constructor as its em size.
        /// </summary>
        private static Font GetValidFont(string fontFamily, double lineHeight)
        {
            var family = MeasureString.GetFontFamilyOrDefault(fontFamily);
            var validStyle = GetValidStyle(family, FontStyle.Regular);
            Font stringFont = null;
            if(validStyle == null)
                stringFont = new Font(FontFamily.GenericSansSerif, (float)lineHeight);
            else
                stringFont = new Font(family, (float)lineHeight, validStyle.Value);
            return stringFont;
        }

        private static string GetText(string userText)
        {
            // Empty or null text is replaced by a placeholder so the title remains visible while
            // being edited.
            if(string.IsNullOrEmpty(userText))
            {
                return "Titles will appear here";
            }
            else
            {
                return userText;
            }
        }


        private void RenderCentered(IRenderTarget target, Project project, Clip clip, dynamic tuple, int frame,
                                    bool fade, StringAlignment valign)
        {
            Bitmap gdiTargetBitmap = gdiBitmapPool.Alloc(new BufferSizeKey(target.PixelWidth, target.PixelHeight));
            Size size = new Size(gdiTargetBitmap.Width, gdiTargetBitmap.Height);

            // Font height is stored relative to a 480-pixel-tall frame; fontHeight 24 on a
            // 1080-pixel target gives 24 * 1080 / 480 = 54.
            double stringHeightSize = (double)(tuple.fontHeight * size.Height / 480d);
            TimeSpan timeSince = clip.DurationOfFrames(frame) - tuple.startTime;
            TimeSpan duration = tuple.duration;

            //compute opacity from animation value
            double fadeInOpacity = Math.Min(1d, timeSince.TotalSeconds * 3d); //one third a second fade in
            // For a 3 s title at 0.1 s, fade-in is 0.3 and fade-out is min(1, 8.7) = 1, so opacity
            // is 0.3; at 2.9 s the fade-out gives 0.3 instead.
            double fadeOutOpacity = Math.Min(1d, (duration.TotalSeconds - timeSince.TotalSeconds) * 3d); //one third a second fade out

            double opacity = Math.Min(fadeInOpacity, fadeOutOpacity);
            if(!fade)
                opacity = 1d;

            using(var g = Graphics.FromImage(gdiTargetBitmap))
            {
                // SourceCopy makes Clear overwrite the pooled bitmap's old pixels with
                // transparency rather than blend over them; SourceOver is restored so antialiased
                // text blends.
                g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                g.Clear(Color.Transparent);
                g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;

                using Font stringFont = GetValidFont(tuple.fontFamily, stringHeightSize);
                using var format = StringFormat.GenericTypographic;
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = valign;

                // The WPF colour is copied channel by channel into a GDI+ colour, alpha included.
                System.Windows.Media.Color textColor = tuple.textColor;
                using SolidBrush stringBrush = new SolidBrush(Color.FromArgb(textColor.A, textColor.R, textColor.G, textColor.B));

                g.DrawString(GetText(tuple.text), stringFont, stringBrush, new Rectangle(0, 0, size.Width, size.Height), format);
            }

            var opacityBitmap = factory.AllocBitmap(gdiTargetBitmap.Width, gdiTargetBitmap.Height);
            GDIInterop.CopyFromGDI(gdiTargetBitmap, opacityBitmap);

            // Opacity is applied by the brush's Alpha when compositing, not baked into the text
            // colour.
            var opacityBrush = new Drawing2D.TextureBrush(opacityBitmap) { Alpha = opacity };

            target.DrawRectangle(new System.Windows.Rect(0, 0, target.PixelWidth, target.PixelHeight), opacityBrush);


            factory.Free(opacityBitmap);
            gdiBitmapPool.Free(gdiTargetBitmap);
        }

        private void RenderScrollUp(IRenderTarget target, Project project, Clip clip, dynamic tuple, int frame)
        {
            Bitmap gdiBitmap = gdiBitmapPool.Alloc(new BufferSizeKey(target.PixelWidth, target.PixelHeight));
            Size size = new Size(gdiBitmap.Width, gdiBitmap.Height);

            using(var g = Graphics.FromImage(gdiBitmap))
            {
                g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                g.Clear(Color.Transparent);
                g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;

                // how big one line should be
                double fontSize = size.Height / tuple.linesPerScreen;

                FontFamily family = MeasureString.GetFontFamilyOrDefault(tuple.fontFamily);
                FontStyle? validStyle = GetValidStyle(family, FontStyle.Regular);
                Font stringFont = null;
                if(validStyle == null)
                    stringFont = new Font(FontFamily.GenericSansSerif, (float)fontSize);
                else
                    stringFont = new Font(family, (float)fontSize, validStyle.Value);
                var format = StringFormat.GenericTypographic;
                format.Alignment = StringAlignment.Center;

                // Height is measured with wrapping at the bitmap width and becomes the text
                // rectangle's height.
                SizeF textSizeF = g.MeasureString(tuple.text, stringFont, size.Width, format);

                //- how long it has been since the title started
                TimeSpan timeSince = clip.DurationOfFrames(frame) - (TimeSpan)tuple.startTime;


                //seconds * line/second
                double pixelsUp = ((double)(tuple.linesPerSecond * timeSince.TotalSeconds)) * fontSize;

                g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                // The text block's top starts at the bitmap's bottom and rises by pixelsUp; with 2
                // lines per second at 1.5 s and 60-pixel lines, pixelsUp is 180, putting the top
                // at 720 - 180 = 540.
                Rectangle textRectangle = new Rectangle(0, size.Height - (int)pixelsUp,
                                                        size.Width, (int)Math.Ceiling(textSizeF.Height));

                System.Windows.Media.Color textColor = tuple.textColor;
                SolidBrush stringBrush = new SolidBrush(Color.FromArgb(textColor.A, textColor.R, textColor.G, textColor.B));
                g.DrawString(GetText(tuple.text), stringFont, stringBrush, textRectangle, format);
            }

            var textBitmap = factory.AllocBitmap(gdiBitmap.Width, gdiBitmap.Height);
            GDIInterop.CopyFromGDI(gdiBitmap, textBitmap);
            // No Alpha is set here, so scroll-up titles get no fade.
            var textBrush = new Drawing2D.TextureBrush(textBitmap);


            target.DrawRectangle(new System.Windows.Rect(0, 0, target.PixelWidth, target.PixelHeight), textBrush);


            // Both bitmaps are released only after DrawRectangle has used them.
            factory.Free(textBitmap);
            gdiBitmapPool.Free(gdiBitmap);
        }
    }
}
