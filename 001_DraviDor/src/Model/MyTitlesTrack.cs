/*
 * Models a timeline track of title clips as relational tables: Clips holds each clip's id, type
 * and start time, and three more tables with an id column hold settings for scroll-up, centered
 * and subtitle titles. Duration and placement queries join Clips with end times or durations from
 * TitlesFunctions, computed against the parent project. CreateSpace pushes later clips back
 * through the project's command buffer, so each move comes with its own undo.
 */
using System;
using System.Linq;
using DraviDor.Model;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;
using Ionic.Zip;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Linq.Expressions;
using Relational2;


namespace DraviDor.Model
{
    public class MyTitlesTrack : Track
    {
        /// <summary>
        /// Shared by every instance; AllocID returns the current value and then increments it, so
        /// the first ID is 1.
        /// </summary>
        static int nextID = 1;
        public static int AllocID() { return nextID ++; }

        public readonly Table Clips = new Table(
            new TableDesc().AddColumn<int>("id")
                            .AddColumn<TitlesClipType>("type")
                            .AddColumn<TimeSpan>("startTime"));

        public readonly Table ScrollUpTable = new Table(
            new TableDesc().AddColumn<int>("id")
                            .AddColumn<double>("linesPerScreen")
                            .AddColumn<double>("linesPerSecond")
                            .AddColumn<string>("fontFamily")
                            .AddColumn<string>("text")
                            .AddColumn<Color>("textColor"));

        public readonly Table CenteredTable = new Table(
            new TableDesc().AddColumn<int>("id")
                            .AddColumn<string>("text")
                            .AddColumn<TimeSpan>("duration")
                            .AddColumn<string>("fontFamily")
                            .AddColumn<double>("fontHeight")
                            .AddColumn<Color>("textColor"));

        public readonly Table SubtitlesTable = new Table(
            new TableDesc().AddColumn<int>("id")
                            .AddColumn<string>("text")
                            .AddColumn<TimeSpan>("duration")
                            .AddColumn<string>("fontFamily")
                            .AddColumn<double>("fontHeight")
                            .AddColumn<Color>("textColor"));

        private Project parentProject;

        public MyTitlesTrack(int id, Project parentProject)
            : base(id)
        {
            this.parentProject = parentProject;
        }

        public override TimeSpan GetMinimumDuration(double fps, double frameMultiplier)
        {
            // An empty result gives null, which becomes a zero minimum duration.
            TimeSpan? duration = TitlesFunctions.TrackDuration(this, parentProject).FirstCellOrDefault<TimeSpan>();

            return duration ?? TimeSpan.Zero;
        }

        /// <summary>
        /// Returns desiredTime, clamped to zero, unless a clip covers it (start &lt;= t &lt; end);
        /// then it returns the latest end among those clips, e.g. a 2s–5s clip and a desired 3s
        /// give 5s.
        /// </summary>
        public TimeSpan GetFirstFreeSpace(TimeSpan desiredTime)
        {
            if (desiredTime < TimeSpan.Zero)
                desiredTime = TimeSpan.Zero;

            Relation ends = Clips.Join(TitlesFunctions.EndTimes(this, parentProject)).Where(x => x.startTime <= desiredTime && x.endTime > desiredTime);

            if (ends.Tuples.Count() > 0)
                return ends.Aggregate<TimeSpan>("max", TimeSpan.Zero,
                    (acc, item) => item.endTime > acc ? item.endTime : acc).FirstCellOrDefault<TimeSpan>();
            else return desiredTime;
        }

        public void CreateSpace(TimeSpan startTime, TimeSpan duration)
        { // for the title track, parameters can only be times
            // later holds clips ending after startTime, and overlapping holds those that also
            // start before the gap's end.
            Relation later = Clips.Join(TitlesFunctions.Durations(this, parentProject)).Where(x => x.startTime + x.duration > startTime);
            Relation overlapping = later.Where(x => x.startTime < startTime + duration);
            if (overlapping.Tuples.Any())
            {
                var earliestOverlapStart = overlapping.Aggregate<TimeSpan>("min", TimeSpan.MaxValue,
                       (acc, item) => item.startTime < acc ? item.startTime : acc).FirstCellOrDefault<TimeSpan>();
                // Shift so the earliest overlapping clip starts at the gap's end: a 4s gap at 10s
                // with a clip starting at 8s gives 14 − 8 = 6s for every later clip.
                var change = (startTime + duration) - earliestOverlapStart;
                // ToList snapshots the rows before the updates change Clips.
                foreach (dynamic tuple in later.Tuples.ToList())
                {
                    var newStartTime = tuple.startTime + change;
                    var oldStartTime = tuple.startTime;

                    // Each call gets a redo and undo pair, with the old start time captured for
                    // the undo.
                    parentProject.CommandBuffer.Apply(() => Clips.Update(x => x.id == tuple.id, new { startTime = newStartTime }),
                                               () => Clips.Update(x => x.id == tuple.id, new { startTime = oldStartTime }));
                }
            }
        }
    }
}
