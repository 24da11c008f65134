/*
 * Draws one frame of a video track. It finds the clip covering that frame's time and fetches a
 * bitmap of the clip's source file at the matching offset. The bitmap is copied into a factory
 * bitmap, which then fills the whole target. If no clip covers the time, nothing is drawn.
 */
using ICanAnimate2.Model;
using System;
using System.Linq;
using System.Drawing;
using Drawing2D;
using System.Windows;

using Relational2;

namespace ICanAnimate2.Rendering.TrackRenderers
{
    public class VideoTrackRenderer : IDisposable
    {
        Func<string, TimeSpan, Bitmap> getVideoFrame;

        public VideoTrackRenderer(IRenderFactory factory, Func<string, TimeSpan, Bitmap> getVideoFrame)
        {
            this.factory = factory;
            this.getVideoFrame = getVideoFrame;
        }

        public void Dispose()
        {
        }

        IRenderFactory factory;

        public void Render(IRenderTarget target, Project project, Clip clip, VideoTrack track, Int32 frame)
        {
            var time = clip.DurationOfFrames(frame);
            // Start times are inclusive and end times exclusive, so at a shared boundary only the
            // later clip matches.
            var clips = track.EndTimes().Join(track.Clips).Where(x => x.startTime <= time && time < x.endTime);

            if (clips.Tuples.Any())
            {
                dynamic activeClip = clips.Tuples.First();
                var resource = (ProjectResource)activeClip.resource;
                // The source offset is sourceStart plus the time since the clip began. For
                // example, sourceStart 5s, clip start 10s and time 12s give 7s.
                var sourceStart = activeClip.sourceStart + time - activeClip.startTime;

                if (sourceStart < TimeSpan.Zero)
                    sourceStart = TimeSpan.Zero;

                IBitmap destBmp = null;
                using (Bitmap bmp = getVideoFrame(resource.AbsolutePath, sourceStart))
                {
                    destBmp = factory.AllocBitmap(bmp.Width, bmp.Height);
                    GDIInterop.CopyFromGDI(bmp, destBmp);
                }
                target.DrawRectangle(new Rect(0, 0, target.PixelWidth, target.PixelHeight), new Drawing2D.TextureBrush(destBmp));
                // The factory bitmap is freed right after drawing, so the target must not need it
                // once DrawRectangle returns.
                factory.Free(destBmp);
            }
        }
    }
}
