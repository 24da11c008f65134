/*
 * Front end for all rendering. It picks a Direct3D or GDI render factory once, shares it with one
 * StoredRenderer and one LiveRenderer, and routes project, live, clip and track requests to them.
 * Project, live and clip renders can be timed and stamped with the elapsed milliseconds. Project
 * and clip renders can also carry a trial watermark, drawn over the finished bitmap with GDI+.
 */
using System;
using System.Drawing;
using Drawing2D;
using ICanAnimate2.Logging;
using ICanAnimate2.Model;
using ICanAnimate2.Rendering.TrackRenderers;

namespace ICanAnimate2.Rendering
{
    public class RenderController
    {
        private IRenderFactory renderFactory;
        private LiveRenderer liveRenderer;
        private StoredRenderer storedRenderer;
        private bool showPerfCounter;


        public RenderController(
            IntPtr hwnd, 
            bool forceSoftware, 
            long rtPoolCapacity, 
            long bitmapPoolCapacity, 
            IObservable<bool> showPerfCounterStream,
            IFrameProvider frameProvider,
            Func<string, TimeSpan, Bitmap> getVideoFrame,
            ILogger logger)
        {
            // The flag is written from the stream's thread and read on every render with no
            // synchronisation, so a render stops the stopwatch only if it started one.
            showPerfCounterStream.Subscribe(x => showPerfCounter = x);

            // Direct3D is used when it is supported and not forced off; if its factory throws, the
            // exception is logged and GDI takes over with the same pool capacities.
            if (Drawing2D.Direct3DRenderer.Direct3DFactory.IsSupported && !forceSoftware)
            {
                try
                {
                    renderFactory = new Drawing2D.Direct3DRenderer.Direct3DFactory(hwnd, rtPoolCapacity, bitmapPoolCapacity);
                }
                catch (Exception ex)
                {
                    logger.LogException(ex);
                    renderFactory = new Drawing2D.GDIRenderer.GDIRenderFactory(rtPoolCapacity, bitmapPoolCapacity);
                }
            }
            else
            {
                renderFactory = new Drawing2D.GDIRenderer.GDIRenderFactory(rtPoolCapacity, bitmapPoolCapacity);
            }
            // Both renderers share this factory and its pools; LiveRenderer builds its own
            // StoredRenderer on it.
            storedRenderer = new StoredRenderer(renderFactory, frameProvider, getVideoFrame);
            liveRenderer = new LiveRenderer(renderFactory, frameProvider, getVideoFrame);
        }

        public void RenderProjectFrame(
            Bitmap target, 
            Project project, 
            TimeSpan offset, 
            FrameQuality frameQuality,
            bool showWatermark)
        {
            // The stopwatch covers only the render call, so drawing the perf text and the
            // watermark is not timed.
            System.Diagnostics.Stopwatch sw = null;
            if (showPerfCounter)
            {
                sw = new System.Diagnostics.Stopwatch();
                sw.Start();
            }

            ProjectRenderer.Render(target, project, offset, renderFactory, storedRenderer, frameQuality);

            if (sw != null)
            {
                sw.Stop();     
                RenderPerfCounter(sw, target);
            }

            // The watermark goes on after the perf counter, so where the two overlap the watermark
            // is on top.
            if (showWatermark)
            {
                RenderWatermark(target);
            }
        }

        /// <summary>
        /// Live frames are timed like the others but never get a watermark.
        /// </summary>
        public void RenderLiveFrame(
            Bitmap target,
            Project project,
            Clip clip,
            int frame,
            int onionSkinLayers,
            LiveFeedData liveFeed)
        {
            System.Diagnostics.Stopwatch sw = null;
            if (showPerfCounter)
            {
                sw = new System.Diagnostics.Stopwatch();
                sw.Start();
            }

            liveRenderer.RenderLive(target, project, clip, frame, onionSkinLayers, liveFeed);

            if (sw != null)
            {
                sw.Stop();     
                RenderPerfCounter(sw, target);
            }
        }

        public void RenderClipFrame(
            Bitmap target, 
            Project project, 
            Clip clip, 
            int frame,
            bool showWatermark)
        {
            System.Diagnostics.Stopwatch sw = null;
            if (showPerfCounter)
            {
                sw = new System.Diagnostics.Stopwatch();
                sw.Start();
            }

            // Clip frames are always rendered at Preview quality, and track frames below at Thumb
            // quality.
            storedRenderer.RenderStored(target, project, clip, frame, FrameQuality.Preview);

            if (sw != null)
            {
                sw.Stop();     
                RenderPerfCounter(sw, target);
            }

            if (showWatermark)
            {
                RenderWatermark(target);
            }
        }

        public void RenderTrackFrameOverCheckers(
            Bitmap target, 
            Project project, 
            Clip clip, 
            Track track, 
            int frame)
        {
            storedRenderer.RenderTrackOverCheckers(target, project, clip, track, frame, FrameQuality.Thumb);
        }

        /// <summary>
        /// Passes straight through to StoredRenderer with the caller's quality, untimed and without
        /// a watermark.
        /// </summary>
        public void RenderStopMotionWithoutAlpha(
            Bitmap target,
            Project project,
            Clip clip,
            int frame,
            FrameQuality frameQuality)
        {
            storedRenderer.RenderStopMotionWithoutAlpha(target, project, clip, frame, frameQuality);
        }

        /// <summary>
        /// Draws the elapsed time in the top-right corner on a white box 4 pixels wider and taller
        /// than the text; the format drops leading zeros, so 12.5 ms shows as 12.50 and 0.25 ms as
        /// .25.
        /// </summary>
        private static void RenderPerfCounter(System.Diagnostics.Stopwatch sw, Bitmap image)
        {
            using (var graphics = Graphics.FromImage(image))
            {
                var font = new Font("Courier New", 14);
                var text = sw.Elapsed.TotalMilliseconds.ToString("#######.00");
                var size = graphics.MeasureString(text, font);
                // The box is flush with the right edge: a 640-wide image and 60-wide text give x =
                // 640 - 64 = 576.
                var x = image.Width - ((int)size.Width + 4);
                var y = 0;
                graphics.FillRectangle(new SolidBrush(Color.White), 
                    new Rectangle(x, y, (int)size.Width + 4, (int)size.Height + 4));
                graphics.DrawString(text, font, new SolidBrush(Color.Black), x, y);
                font.Dispose();
            }
        }

        private static void RenderWatermark(Bitmap image)
        {
            using (var graphics = Graphics.FromImage(image))
            {
                var font = new Font("Arial", 14);
                var text = "Created with trial version of Animate It!";
                var size = graphics.MeasureString(text, font);
                // Centres the text horizontally and places it a third of the way down: on 640×480
                // with 300-pixel-wide text, x = 320 - 150 = 170 and y = 160.
                var x = image.Width / 2 - (int)size.Width / 2;
                var y = image.Height / 3;
                graphics.FillRectangle(new SolidBrush(Color.White),
                    new Rectangle(x, y, (int)size.Width + 4, (int)size.Height + 4));
                graphics.DrawString(text, font, new SolidBrush(Color.Black), x, y);
                font.Dispose();
            }
        }
    }
}
