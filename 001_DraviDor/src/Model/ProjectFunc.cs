/*
 * Maps a playback time offset onto the clip frames a project shows, laying clips end to end and
 * letting each clip's intro transition overlap the tail of the clip before it. Every transition's
 * length comes from GetTransitionDuration, and GetTotalDuration and GetClipStartTime subtract that
 * same clamped length, so clip starts, transition spans and total length agree with one another.
 * GetFrameComposition looks for a covering transition first, then a plain clip. Nothing is cached;
 * each call recomputes from project.Clips.
 */
using DraviDor.ReactiveModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace DraviDor.Model
{
    public static class ProjectFunc
    {
        /// <summary>
        /// An intro transition of the clip at index BeforeClip, holding the length the clip asked
        /// for before any clamping.
        /// </summary>
        private class Transition
        {
            public int BeforeClip { get; private set; }
            public TimeSpan DesiredDuration { get; private set; }
            public TransitionType Type { get; private set; }

            public Transition(int beforeClip, TimeSpan desiredDuration, TransitionType type)
            {
                BeforeClip = beforeClip;
                DesiredDuration = desiredDuration;
                Type = type;
            }
        }
        /// <summary>
        /// Yields transitions in clip order, one per clip whose intro is not None, so BeforeClip is
        /// always an index inside Clips.
        /// </summary>
        private static IEnumerable<Transition> GetTransitions(Project project)
        {
            foreach (Clip clip in project.Clips)
            {
                if (clip.IntroTransition.Current != TransitionType.None)
                {
                    yield return new Transition(project.Clips.IndexOf(clip), clip.IntroTransitionDuration, clip.IntroTransition.Current);
                }
            }
        }
        private static TimeSpan Min(TimeSpan x, TimeSpan y)
        {
            return x < y ? x : y;
        }
        private static TimeSpan Div(TimeSpan a, double b)
        {
            return TimeSpan.FromSeconds(a.TotalSeconds / b);
        }

        /// <summary>
        /// Get the transition duration of a transition. Return the longest possible duration that is not longer than desired and 
        /// does not overlap with next transition.
        /// </summary>
        private static TimeSpan GetTransitionDuration(Project project, Transition transition)
        {
            TimeSpan d = transition.DesiredDuration;
            // Caps the length at half of this clip and then at half of the previous clip. Example:
            // desired 3 s, clip 4 s, previous clip 10 s gives min(2, 3) = 2, then min(5, 2) = 2 s.
            // The first clip has no previous clip, so only its own half applies.
            d = Min(Div(project.Clips[transition.BeforeClip].Duration(), 2.0), d);
            if (transition.BeforeClip > 0)
            {
                d = Min(Div(project.Clips[transition.BeforeClip - 1].Duration(), 2.0), d);
            }
            return d;
        }
        /// <summary>
        /// Half-open test: an offset equal to the clip's end is outside it.
        /// </summary>
        private static bool IsInClip(Project project, Clip clip, TimeSpan offset)
        {
            TimeSpan startTime = GetClipStartTime(project, clip);
            TimeSpan endTime = startTime + clip.Duration();
            return offset >= startTime && offset < endTime;
        }
        /// <summary>
        /// An intro transition spans the first GetTransitionDuration of its clip. GetClipStartTime
        /// moves that clip earlier by the same amount, so the span exactly overlaps the tail of the
        /// previous clip.
        /// </summary>
        private static Tuple<TimeSpan, TimeSpan> TransitionInterval(Project project, Transition transition)
        {
            if (transition.BeforeClip == project.Clips.Count)
            {
                // After last clip
                Clip lastClip = project.Clips[transition.BeforeClip - 1];
                TimeSpan lastClipEnd = GetClipStartTime(project, lastClip) + lastClip.Duration();
                return new Tuple<TimeSpan, TimeSpan>(lastClipEnd - GetTransitionDuration(project, transition), lastClipEnd);
            }
            else
            {
                // Before clip
                TimeSpan startTime = GetClipStartTime(project, project.Clips[transition.BeforeClip]);
                TimeSpan endTime = startTime + GetTransitionDuration(project, transition);
                return new Tuple<TimeSpan, TimeSpan>(startTime, endTime);
            }
        }
        private static bool IsInTransition(Project project, Transition transition, TimeSpan offset)
        {
            Tuple<TimeSpan, TimeSpan> t = TransitionInterval(project, transition);
            return offset >= t.Item1 && offset < t.Item2;
        }

        /// <summary>
        /// @offset must be in the transition, otherwise result is undefined.
        /// </summary>
        private static double PositionInTransition(Project project, Transition transition, TimeSpan offset)
        {
            Tuple<TimeSpan, TimeSpan> t = TransitionInterval(project, transition);
            // Fraction of the span already elapsed. Example: span 10 s to 12 s and offset 11 s
            // gives 1 / 2 = 0.5.
            return (offset - t.Item1).TotalSeconds / (t.Item2 - t.Item1).TotalSeconds;
        }
        public static FrameComposition GetFrameComposition(this Project project, TimeSpan offset)
        {
            if (offset < TimeSpan.Zero || offset > GetTotalDuration(project))
            {
                return null;
            }

            // Transitions are tried before clips because inside an overlap the offset lies in two
            // clips and both frames are needed. The first transition in clip order wins.
            Transition transition = GetTransitions(project).FirstOrDefault(x => IsInTransition(project, x, offset));
            if (transition == null)
            {
                Clip clip = project.Clips.FirstOrDefault(x => IsInClip(project, x, offset));
                if (clip == null)
                {
                    return null;
                }
                else
                {
                    FrameLocation loc = new FrameLocation(project, clip, offset - GetClipStartTime(project, clip));
                    return new FrameComposition { isInTransition = false, frame1 = loc };
                }
            }
            else
            {
                FrameComposition c = new FrameComposition { isInTransition = true, t = PositionInTransition(project, transition, offset), transition = transition.Type };
                // An intro on the first clip has no previous clip, so frame1 stays null.
                if (transition.BeforeClip > 0)
                {
                    Clip clip1 = project.Clips[transition.BeforeClip - 1];
                    c.frame1 = new FrameLocation(project, clip1, offset - GetClipStartTime(project, clip1));
                }
                if (transition.BeforeClip < project.Clips.Count)
                {
                    Clip clip2 = project.Clips[transition.BeforeClip];
                    c.frame2 = new FrameLocation(project, clip2, offset - GetClipStartTime(project, clip2));
                }
                return c;
            }
        }

        public static TimeSpan GetTotalDuration(this Project project)
        {
            if (project.Clips.Count == 0)
            {
                return TimeSpan.Zero;
            }

            TimeSpan clipsDuration = project.Clips.Select(x => x.Duration()).Aggregate((sum, next) => sum + next);
            // Each intro after the first clip overlaps two clips, so its clamped length is
            // subtracted once. Example: clips of 4 s and 6 s with a 3 s intro on the second give
            // 10 - min(3, 3, 2) = 8 s.
            TimeSpan transitionDuration = GetTransitions(project).Where(x => x.BeforeClip != 0 && x.BeforeClip != project.Clips.Count)
                .Select(x => GetTransitionDuration(project, x))
                .Aggregate(TimeSpan.Zero, (sum, next) => sum + next);
            return clipsDuration - transitionDuration;
        }

        public static TimeSpan GetClipStartTime(this Project project, Clip clip)
        {
            int clipIndex = project.Clips.IndexOf(clip);
            if (clipIndex == 0)
            {
                return TimeSpan.Zero;
            }

            // Sums the durations of the earlier clips, then subtracts every intro from clip 1 up
            // to and including this one, since each intro pulls its own clip and all later clips
            // earlier. With the clips above, clip 1 starts at 4 - 2 = 2 s.
            TimeSpan startTime = project.Clips.Where(x => project.Clips.IndexOf(x) < clipIndex).Select(x => x.Duration()).Aggregate((sum, next) => sum + next);

            TimeSpan transitionDuration = GetTransitions(project).Where(x => x.BeforeClip != 0 && x.BeforeClip <= clipIndex).Select(x => GetTransitionDuration(project, x))
                .Aggregate(TimeSpan.Zero, (sum, next) => sum + next);
            return startTime - transitionDuration;
        }
    }
}
