using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using ICanAnimate2.Model;

namespace ICanAnimate2.Rendering
{
    /// <summary>
    /// Keeps the timeline thumbnails of stop-motion frames, each drawn over checkers so that
    /// keyed-out parts show, until the frame or its track is invalidated. A thumbnail is found
    /// again only for the same Frame at its index, so frames inserted, removed or moved without an
    /// invalidation never show another frame's picture. Thumbnails are kept per
    /// size and dropped least recently used first once they take more than
    /// CacheSettings.AppBitmapPoolCapacity bytes.
    /// </summary>
    public class ThumbRenderer
    {
        private class ThumbKey
        {
            public Project Project;
            public Clip Clip;
            public StopMotionTrack Track;
            public int Index;
            public Frame Frame;
            public int Version;
            public int Width;
            public int Height;

            public override bool Equals(object obj)
            {
                var other = obj as ThumbKey;
                return other != null && Track == other.Track && Index == other.Index && Frame == other.Frame &&
                       Version == other.Version && Width == other.Width && Height == other.Height;
            }

            public override int GetHashCode()
            {
                return Track.GetHashCode() ^ (Index * 397) ^ (Version * 7919) ^ Width ^ (Height << 16);
            }
        }

        private readonly RenderController renderController;
        private readonly LRUCache<ThumbKey, Bitmap> thumbs;
        // Each invalidation takes the next number, so a thumbnail made before it is not found
        // again and ages out of the cache.
        private int invalidations;
        private readonly Dictionary<Tuple<Track, int>, int> frameVersions = new Dictionary<Tuple<Track, int>, int>();
        private readonly Dictionary<Track, int> trackVersions = new Dictionary<Track, int>();

        public ThumbRenderer(RenderController renderController)
        {
            this.renderController = renderController;
            thumbs = new LRUCache<ThumbKey, Bitmap>(CacheSettings.AppBitmapPoolCapacity, RenderThumb,
                (key, thumb) => (long)key.Width * key.Height * 4);
        }

        /// <summary>
        /// Fills the buffer with the thumbnail of the frame at index, rendering it when it isn't
        /// kept at the buffer's size.
        /// </summary>
        public void Render(Project project, Clip clip, StopMotionTrack track, int index, Bitmap buffer)
        {
            int frameVersion, trackVersion;
            frameVersions.TryGetValue(Tuple.Create((Track)track, index), out frameVersion);
            trackVersions.TryGetValue(track, out trackVersion);
            var thumb = thumbs.Get(new ThumbKey
            {
                Project = project,
                Clip = clip,
                Track = track,
                Index = index,
                Frame = track.Frames.ElementAtOrDefault(index),
                Version = Math.Max(frameVersion, trackVersion),
                Width = buffer.Width,
                Height = buffer.Height
            });

            using (var gfx = Graphics.FromImage(buffer))
            {
                gfx.CompositingMode = CompositingMode.SourceCopy;
                gfx.DrawImage(thumb, new Rectangle(0, 0, buffer.Width, buffer.Height));
            }
        }

        public void Invalidate(Clip clip, Track track, int index)
        {
            frameVersions[Tuple.Create(track, index)] = ++invalidations;
        }

        public void InvalidateTrack(Track track)
        {
            trackVersions[track] = ++invalidations;
        }

        private Bitmap RenderThumb(ThumbKey key)
        {
            var thumb = new Bitmap(key.Width, key.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            renderController.RenderTrackFrameOverCheckers(thumb, key.Project, key.Clip, key.Track, key.Index);
            return thumb;
        }
    }
}
