using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DraviDor.Model;
using DraviDor.ReactiveModel;
using LanvoNor;
using Relational2;
using Xunit;

namespace DraviDor.Tests
{
    public class VideoTrackTests
    {
        private static ProjectResource Resource(string path)
        {
            return new ProjectResource(null, path);
        }

        [Fact]
        public void DurationAndNamesFollowTheClipTableLive()
        {
            var track = new VideoTrack(Track.AllocId());
            var durations = new List<TimeSpan>();
            // Only added rows are collected, so each new duration shows up as an added row.
            RelationObserver.RelationSubscribe(CancellationToken.None, VideoFunc.TrackDuration(track),
                change => durations.AddRange(change.ItemsAdded.Select(x => (TimeSpan)x.Get("duration"))));
            var names = VideoFunc.ClipNames(track.Clips);

            track.Clips.Insert(new VideoClip(1, Resource("Imported Video/walk.wmv"), TimeSpan.FromSeconds(2), TimeSpan.Zero, TimeSpan.FromSeconds(3)));
            track.Clips.Insert(new VideoClip(2, Resource("Imported Video/run.wmv"), TimeSpan.Zero, TimeSpan.Zero, TimeSpan.FromSeconds(1)));

            // Zero is the empty track's duration. The second clip does not change the track's
            // duration, so no third entry appears.
            Assert.Equal(new[] { TimeSpan.Zero, TimeSpan.FromSeconds(5) }, durations);
            // Names are the file names without their folder, in insertion order.
            Assert.Equal(new[] { "walk.wmv", "run.wmv" }, names.Tuples.Select(x => (string)x.name));
        }

        [Fact]
        public void AValueRelationStartingEmptyKeepsOnlyTheLatestValue()
        {
            var value = new Value<string>(null);
            var relation = value.AsRelation("name");
            value.Current = "walk.wmv";

            // Starting from null, the relation ends with just the latest value and no null row.
            Assert.Equal(new[] { "walk.wmv" }, relation.Tuples.Select(x => (string)x.name));
        }
    }
}
