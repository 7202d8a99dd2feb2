/*
 * Keeps a VideoFileReader per file name, built by the factory given to BasicCache, and answers
 * duration and frame-at-seconds queries through it. Flush passes straight to the cache's Flush.
 */
using System;
using DraviDor.VideoCacheing.VideoStreaming;
using VideoReader;
using System.Drawing;

namespace DraviDor.VideoCacheing
{
    public class VideoCache
    {
        private BasicCache<string, VideoFileReader> readers;

        public VideoCache()
        {
            readers = new BasicCache<string, VideoFileReader>((string x) => new VideoFileReader(x));
        }

        public void Flush()
        {
            readers.Flush();
        }

        public TimeSpan GetDuration(string filename)
        {
            return readers.Get(filename).Duration;
        }

        public Bitmap GetFrame(string filename, double offsetInSeconds)
        {
            return readers.Get(filename).GetSample(offsetInSeconds);
        }
    }
}
