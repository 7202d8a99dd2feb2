using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DraviDor.Model;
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
            RelationObserver.RelationSubscribe(CancellationToken.None, VideoFunc.TrackDuration(track),
                change => durations.AddRange(change.ItemsAdded.Select(x => (TimeSpan)x.Get("duration"))));
            var names = VideoFunc.ClipNames(track.Clips);

            track.Clips.Insert(new VideoClip(1, Resource("Imported Video/walk.wmv"), TimeSpan.FromSeconds(2), TimeSpan.Zero, TimeSpan.FromSeconds(3)));
            track.Clips.Insert(new VideoClip(2, Resource("Imported Video/run.wmv"), TimeSpan.Zero, TimeSpan.Zero, TimeSpan.FromSeconds(1)));

            Assert.Equal(new[] { TimeSpan.Zero, TimeSpan.FromSeconds(5) }, durations);
            Assert.Equal(new[] { "walk.wmv", "run.wmv" }, names.Tuples.Select(x => (string)x.name));
        }

        [Fact]
        public void MovingAClipIsADeleteAndAnInsertByPosition()
        {
            var track = new VideoTrack(Track.AllocId());
            var resource = Resource("a.wmv");
            track.Clips.Insert(new VideoClip(7, resource, TimeSpan.Zero, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(4)));
            dynamic row = track.Clips.Where(x => x.id == 7).Tuples.First();

            track.Clips.Delete(x => x.id == 7);
            track.Clips.Insert(new { id = 7, resource = row.resource, start = TimeSpan.FromSeconds(3), sourceStart = row.sourceStart, length = row.length });

            var moved = track.Clips.Tuples.Single();
            Assert.Equal(TimeSpan.FromSeconds(3), (TimeSpan)moved.startTime);
            Assert.Equal(TimeSpan.FromSeconds(7), VideoFunc.TrackDuration(track).FirstCellOrDefault<TimeSpan>());
        }

        [Fact]
        public void ReaderRowsMatchColumnsByNameIgnoringCase()
        {
            var track = new VideoTrack(Track.AllocId());
            track.Clips.Insert(new { Id = 3, Resource = Resource("b.wmv"), StartTime = TimeSpan.FromSeconds(1), SourceStart = TimeSpan.Zero, SourceLength = TimeSpan.FromSeconds(2) });

            var row = track.Clips.Tuples.Single();
            Assert.Equal(3, (int)row.id);
            Assert.Equal(TimeSpan.FromSeconds(2), (TimeSpan)row.length);
            Assert.Equal(TimeSpan.FromSeconds(3), VideoFunc.TrackDuration(track).FirstCellOrDefault<TimeSpan>());
        }
    }
}
