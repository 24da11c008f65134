/*
 * Renders a clip's stored tracks into render targets or GDI bitmaps. Each full render clears to
 * the clip's background colour, then walks the tracks from the last index to the first, so track 0
 * is drawn last and ends on top. Each track goes to one of four type-specific renderers. The
 * Bitmap overloads borrow a pooled render target, render, copy the pixels out through GDIInterop
 * and free the target, also on failure; exceptions are swallowed throughout.
 */
using System;
using System.Drawing;
using System.Windows;
using Drawing2D;
using ICanAnimate2.Logging;
using ICanAnimate2.Model;
using System.Windows.Media;
using ICanAnimate2.Rendering.TrackRenderers;
using ImageProcessing;

namespace ICanAnimate2.Rendering
{
    public class StoredRenderer : IDisposable
    {
        private IRenderFactory renderFactory;

        private StopMotionTrackRenderer smRenderer;
        private DrawingTrackRenderer dtRenderer;
        private TitlesTrackRenderer titlesRenderer;
        private VideoTrackRenderer videoRenderer;
        
        /// <summary>
        /// Static, so every StoredRenderer shares one pool of GDI bitmaps, which is handed to the
        /// drawing and titles renderers; the first constructor creates it.
        /// </summary>
        private static LRUPool<BufferSizeKey, Bitmap> gdiBitmapPool;

        public StoredRenderer(
            IRenderFactory renderFactory,
            IFrameProvider frameProvider,
            Func<string, TimeSpan, Bitmap> getVideoFrame)
        {
            this.renderFactory = renderFactory;

            if (gdiBitmapPool == null)
            {
                // The pool's capacity is 10 MiB against a cost of four bytes per pixel, so a
                // 1920×1080 bitmap costs 8,294,400 bytes and two of them exceed it.
                gdiBitmapPool = new LRUPool<BufferSizeKey, Bitmap>(10 * 1048576, 
                    key => new Bitmap(key.Width, key.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb),
                    key => key.Width * key.Height * 4);
            }

            smRenderer = new StopMotionTrackRenderer(renderFactory, frameProvider);
            dtRenderer = new DrawingTrackRenderer(renderFactory, gdiBitmapPool);
            titlesRenderer = new TitlesTrackRenderer(renderFactory, gdiBitmapPool);
            videoRenderer = new VideoTrackRenderer(renderFactory, getVideoFrame);
        }


        /// <summary>
        /// Disposes the four track renderers; the shared static pool is not touched here.
        /// </summary>
        public void Dispose()
        {
            smRenderer.Dispose();
            dtRenderer.Dispose();
            titlesRenderer.Dispose();
            videoRenderer.Dispose();
        }

        public void RenderStored(
            Bitmap target,
            Project project,
            Clip clip,
            int frame,
            FrameQuality frameQuality)
        {
            IRenderTarget rt = null;
            try
            {
                // When the factory cannot render, the bitmap is left untouched and no target is
                // allocated.
                if (renderFactory.CanRender())
                {
                    rt = renderFactory.AllocRenderTarget(target.Width, target.Height);
                    RenderStored(rt, project, clip, frame, frameQuality);
                    GDIInterop.CopyToGDI(rt, target);
                    renderFactory.Free(rt);
                    rt = null;
                }
            }
            catch
            {
                // The inner RenderStored swallows its own exceptions, so this path covers a failed
                // allocation or GDI copy; the target is still returned to the pool.
                if (rt != null)
                {
                    renderFactory.Free(rt);
                    rt = null;
                }
            }
        }

        public void RenderStored(
            IRenderTarget renderTarget,
            Project project,
            Clip clip,
            int frame,
            FrameQuality frameQuality)
        {
            try
            {
                if (renderFactory.CanRender())
                {
                    renderTarget.Begin();
                    // The clear to the current background colour comes first, so the tracks draw
                    // over it and nothing from the target's earlier use shows through.
                    renderTarget.Clear(clip.BackgroundColor.Current);
                    // Reverse order: with tracks 0, 1 and 2, track 2 is drawn first and track 0
                    // last, on top.
                    for (int j = clip.Tracks.Count - 1; j >= 0; j--)
                    {
                        var track = clip.Tracks[j];
                        RenderTrack(renderTarget, 
                            project, 
                            clip,
                            track,
                            frame, 
                            frameQuality);
                    }
                    renderTarget.End();
                }                
            }
            catch
            {
            }
        }

        public void RenderTrackOverCheckers(
            Bitmap target,
            Project project,
            Clip clip,
            Track track,
            int frame,
            FrameQuality frameQuality)
        {
            IRenderTarget rt = null;
            try
            {
                if (renderFactory.CanRender())
                {
                    rt = renderFactory.AllocRenderTarget(target.Width, target.Height);
                    rt.Begin();
                    // The checkerboard shows where the single track is transparent; there is no
                    // clear or background colour, so only this track covers it.
                    var checkBrush = new CheckerBrush();
                    checkBrush.OddColor = System.Windows.Media.Color.FromRgb(0xBF, 0xBF, 0xBF);
                    checkBrush.EvenColor = System.Windows.Media.Color.FromRgb(0xFF, 0xFF, 0xFF);
                    // Tiles are 8 pixels where the size divides evenly; a 120×90 thumbnail gets 15
                    // by 11 tiles, so each row is about 8.2 pixels tall.
                    checkBrush.HorizontalTiles = rt.PixelWidth / 8;
                    checkBrush.VerticalTiles = rt.PixelHeight / 8;
                    
                    rt.DrawRectangle(new System.Windows.Rect(0, 0, rt.PixelWidth, rt.PixelHeight), checkBrush);

                    RenderTrack(rt,
                        project,
                        clip,
                        track,
                        frame,
                        frameQuality);

                    rt.End();

                    GDIInterop.CopyToGDI(rt, target);

                    renderFactory.Free(rt);
                    rt = null;
                }
            }
            catch
            {
                // On failure the target is ended and freed, so the pool gets it back.
                if (rt != null)
                {
                    rt.End();
                    renderFactory.Free(rt);
                    rt = null;
                }
            }
        }


        /// <summary>
        /// Works like RenderStored but draws only StopMotionTrack tracks, in the same reverse order
        /// over the background colour, and passes true for the last flag where RenderTrack passes
        /// false.
        /// </summary>
        public void RenderStopMotionWithoutAlpha(
            Bitmap target, 
            Project project, 
            Clip clip, 
            int frame,
            FrameQuality frameQuality)
        {
            IRenderTarget rt = null;
            try
            {
                if (renderFactory.CanRender())
                {
                    rt = renderFactory.AllocRenderTarget(target.Width, target.Height);
                    if (renderFactory.CanRender())
                    {
                        rt.Begin();
                        rt.Clear(clip.BackgroundColor.Current);
                        for (int j = clip.Tracks.Count - 1; j >= 0; j--)
                        {
                            var track = clip.Tracks[j];
                            if (track is StopMotionTrack)
                            {
                                smRenderer.Render(rt, project, (StopMotionTrack)track, frame, frameQuality, true);
                            }
                        }            
                        rt.End();
                    }

                    GDIInterop.CopyToGDI(rt, target);

                    renderFactory.Free(rt);
                    rt = null;
                }
            }
            catch
            {
                if (rt != null)
                {
                    rt.End();
                    renderFactory.Free(rt);
                    rt = null;
                }
            }
    
        }

        private void RenderTrack(
            IRenderTarget target,
            Project project,
            Clip clip,
            Track track,
            int frame, 
            FrameQuality frameQuality)
        {
            // Dispatch goes by runtime type in this order and the first match wins; a track of any
            // other type draws nothing.
            if (track is StopMotionTrack)
            {
                smRenderer.Render(target, project, (StopMotionTrack)track, frame, frameQuality, false);
                return;
            }

            if (track is DrawingTrack)
            {
                dtRenderer.Render(target, project, (DrawingTrack)track, frame);
                return;
            }

            if (track is MyTitlesTrack)
            {
                titlesRenderer.Render(target, project, clip, (MyTitlesTrack)track, frame);
                return;
            }

            if (track is VideoTrack)
            {
                videoRenderer.Render(target, project, clip, (VideoTrack)track, frame);
                return;
            }
        }



        /// <summary>
        /// Builds a mirror about the centre of unit space: ScaleAt by -1 around 0.5 maps x to 1 -
        /// x, so 0.2 becomes 0.8; a false flag leaves that axis at scale 1.
        /// </summary>
        public static Matrix MirrorMatrix(bool flipHorizontal, bool flipVertical)
        {
            Matrix m = new Matrix();
            m.ScaleAt(flipHorizontal ? -1 : 1, flipVertical ? -1 : 1, 0.5, 0.5);
            return m;
        }
    }
}
