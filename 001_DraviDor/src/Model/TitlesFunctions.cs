/*
 * Manages the title clips of a track, which are stored as one row per clip in a shared Clips table
 * (id, type, startTime) plus one matching detail row, with the same id, in one of three type
 * tables. The Create methods insert both rows under an id chosen by the caller, and Delete removes
 * that id from all four tables. Centered and subtitle durations are read from their tables.
 * Scroll-up durations are computed from the measured height of the wrapped text at a
 * 480-pixel-high target. Durations feeds DurationOf and EndTimes, and EndTimes feeds
 * TrackDuration.
 */
using System;
using System.Linq;
using Relational2;

namespace DraviDor.Model
{
    public static class TitlesFunctions
    {
        /// <summary>
        /// A static 1x1 bitmap that exists only to supply a Graphics object for text measurement;
        /// every call to ScrollUpDuration shares it.
        /// </summary>
        static System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(1, 1);

        static System.Drawing.Size GetRenderTargetSize(Project project)
        {
            int h = 480;
            // Standard aspect ratio gives 640x480; any other value gives 853x480, since integer
            // math truncates 480*16/9 = 853.33.
            return new System.Drawing.Size(project.AspectRatio.Current == AspectRatio.Standard ? h * 4 / 3 : h * 16 / 9, h);
        }

        public static TimeSpan ScrollUpDuration(Project project, dynamic record)
        {
            using (System.Drawing.Graphics G = System.Drawing.Graphics.FromImage(bmp))
            {
                var renderTargetSize = GetRenderTargetSize(project);

                // One text line is a screen height divided by lines per screen, so 10 lines per
                // screen on a 480-pixel target gives a 48-pixel font.
                double fontSize = renderTargetSize.Height / record.linesPerScreen;
                System.Drawing.Font font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, (float)fontSize);
                System.Drawing.StringFormat format = System.Drawing.StringFormat.GenericTypographic;
                format.Alignment = System.Drawing.StringAlignment.Center;
                // The text is wrapped to the target width and centered, and its measured height
                // divided by the font size is rounded to give an estimated line count.
                double lines = Math.Round(((System.Drawing.SizeF)G.MeasureString(record.text, font, renderTargetSize.Width, format)).Height / fontSize);

                // Short or empty text still counts as two lines.
                lines = Math.Max(lines, 2);

                // One full screen of lines is added. For example, 5 measured lines at 10 per
                // screen and 2 lines per second gives 15 / 2 = 7.5 seconds.
                lines += record.linesPerScreen;

                return TimeSpan.FromSeconds(lines / (double)record.linesPerSecond);
            }
        }

        public static object GetDataTuple(int id, MyTitlesTrack track)
        {
            // The type stored in Clips decides which detail table is searched; a type other than
            // the three listed returns null.
            TitlesClipType clipType = track.Clips.Where(x => x.id == id).Select("type").FirstCellOrDefault<TitlesClipType>();

            switch (clipType)
            {
                case TitlesClipType.ScrollUp:
                    return track.ScrollUpTable.Where(x => x.id == id).Tuples.FirstOrDefault();
                case TitlesClipType.Centered:
                    return track.CenteredTable.Where(x => x.id == id).Tuples.FirstOrDefault();
                case TitlesClipType.Subtitles:
                    return track.SubtitlesTable.Where(x => x.id == id).Tuples.FirstOrDefault();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Only the detail row is inserted, not the Clips row; a type other than the three listed
        /// inserts nothing.
        /// </summary>
        public static void InsertDataTuple(TitlesClipType type, object tuple, MyTitlesTrack track)
        {
            switch (type)
            {
                case TitlesClipType.ScrollUp:
                    track.ScrollUpTable.Insert(tuple);
                    break;
                case TitlesClipType.Centered:
                    track.CenteredTable.Insert(tuple);
                    break;
                case TitlesClipType.Subtitles:
                    track.SubtitlesTable.Insert(tuple);
                    break;
            }
        }

        public static TimeSpan DurationOf(int id, MyTitlesTrack track, Project project)
        {
            // The full duration relation is built for the track and then filtered to this one id.
            return Durations(track, project).Where(x => x.id == id).Select("duration").FirstCellOrDefault<TimeSpan>();
        }

        public static Relation Durations(MyTitlesTrack track, Project project)
        {
            // The scroll-up table stores no duration, so one is calculated for each row before
            // projecting to id and duration.
            var scrollUpClips = track.ScrollUpTable.Calculate<dynamic>("duration", x => TitlesFunctions.ScrollUpDuration(project, x)).Select("id", "duration");
            var centeredClips = track.CenteredTable.Select("id", "duration");
            var subtitlesClips = track.SubtitlesTable.Select("id", "duration");

            // Every clip contributes one id from exactly one of these tables, so the union holds
            // one duration per clip.
            return RelationComposition.Union(scrollUpClips, centeredClips, subtitlesClips);
        }

        public static Relation EndTimes(MyTitlesTrack track, Project project)
        {
            // Joining with Clips supplies each clip's startTime, so its end time is startTime plus
            // duration.
            return Durations(track, project).Join(track.Clips).Calculate<dynamic>("endTime", x => x.startTime + x.duration).Select("id", "endTime");
        }

        public static Relation TrackDuration(MyTitlesTrack track, Project project)
        {
            // The track length is the latest end time, and the zero seed makes an empty track
            // report zero.
            return TitlesFunctions.EndTimes(track, project).Aggregate("duration", TimeSpan.Zero, (acc, item) => acc > item.endTime ? acc : item.endTime);
        }

        public static int CreateCentered(int newId, TimeSpan startTime, MyTitlesTrack track)
        {
            track.Clips.Insert(
                new
                {
                    id = newId,
                    type = TitlesClipType.Centered,
                    startTime = startTime,
                }
            );

            track.CenteredTable.Insert(
                new
                {
                    id = newId,
                    text = "",
                    duration = CenteredTitlesDefaults.DefaultDuration,
                    fontFamily = TitlesDefaults.DefaultFontFamily,
                    fontSize = CenteredTitlesDefaults.DefaultFontHeight,
                    color = TitlesDefaults.DefaultTextColor
                }
            );

            return newId;
        }

        /// <summary>
        /// Subtitles use the same defaults as centered titles, including the default duration.
        /// </summary>
        public static int CreateSubtitles(int newId, TimeSpan startTime, MyTitlesTrack track)
        {
            track.Clips.Insert(
                new
                {
                    id = newId,
                    type = TitlesClipType.Subtitles,
                    startTime = startTime,
                }
            );

            track.SubtitlesTable.Insert(
                new
                {
                    id = newId,
                    text = "",
                    duration = CenteredTitlesDefaults.DefaultDuration,
                    fontFamily = TitlesDefaults.DefaultFontFamily,
                    fontSize = CenteredTitlesDefaults.DefaultFontHeight,
                    color = TitlesDefaults.DefaultTextColor
                }
            );

            return newId;
        }

        /// <summary>
        /// No duration is stored for a scroll-up clip; ScrollUpDuration derives it from the text
        /// and scroll speed.
        /// </summary>
        public static int CreateScrollUp(int newId, double linesPerScreen, double linesPerSecond, string fontFamily, string text, TimeSpan startTime, MyTitlesTrack track, System.Windows.Media.Color textColor)
        {
            track.Clips.Insert(
                new
                {
                    id = newId,
                    type = TitlesClipType.ScrollUp,
                    startTime = startTime,
                }
            );

            track.ScrollUpTable.Insert(
                new
                {
                    id = newId,
                    linesPerScreen = linesPerScreen,
                    linesPerSecond = linesPerSecond,
                    fontFamily = fontFamily,
                    text = text,
                    textColor = textColor
                }
            );

            return newId;
        }

        /// <summary>
        /// The id is removed from every table whatever its type, so one call clears both the Clips
        /// row and the detail row.
        /// </summary>
        public static void Delete(int id, MyTitlesTrack track)
        {
            track.Clips.Delete(x => x.id == id);
            track.ScrollUpTable.Delete(x => x.id == id);
            track.CenteredTable.Delete(x => x.id == id);
            track.SubtitlesTable.Delete(x => x.id == id);
        }
    }
}
