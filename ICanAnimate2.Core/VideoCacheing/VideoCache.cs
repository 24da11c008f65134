/*
 * Keeps one VideoFileReader per file name, created by BasicCache on the first Get, and serves
 * durations and frames from it; Flush passes straight through to the cache.
 */
using System;
using VideoReader;
using System.Drawing;

namespace ICanAnimate2.VideoCacheing
{
    public class VideoCache
    {
        private BasicCache<string, VideoFileReader> readers;

        public VideoCache()
        {                        
            readers = new BasicCache<string, VideoFileReader>(x => new VideoFileReader(x));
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
            // The offset is passed unchanged, in seconds, to the reader's GetSample.
            return readers.Get(filename).GetSample(offsetInSeconds);
        }
    }
}
