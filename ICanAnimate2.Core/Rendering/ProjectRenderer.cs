/*
 * Renders the project at a time offset into a GDI bitmap, using the frame composition the project
 * supplies. Outside a transition, one clip frame is rendered through StoredRenderer and copied
 * out. Inside a transition, both frames are rendered, snapshotted into pooled bitmaps and blended
 * by TransitionRenderers at position t into a third target. A null composition leaves the bitmap
 * untouched.
 */
using System;
using ICanAnimate2.Model;
using System.Drawing;
using Drawing2D;

namespace ICanAnimate2.Rendering
{
    public static class ProjectRenderer
    {
        public static void Render(
            Bitmap target,
            Project project, 
            TimeSpan offset,
            IRenderFactory renderFactory,
            StoredRenderer frameRenderer,
            FrameQuality frameQuality)
        {
            var composition = project.GetFrameComposition(offset);
            if (composition == null)
            {
                return;
            }

            // isInTransition picks the path; frame2, transition and t are read only in the
            // transition branch.
            if (!composition.isInTransition)
            {
                var rt = renderFactory.AllocRenderTarget(target.Width, target.Height);
                RenderFrame(rt, project, composition.frame1, frameRenderer, frameQuality);
                GDIInterop.CopyToGDI(rt, target);
                renderFactory.Free(rt);
            }
            else
            {
                // Each frame's target is copied to a bitmap and freed before the next is
                // allocated, since the transition renderers take IBitmap inputs and this keeps
                // fewer render targets out of the pool at once.
                var rt1 = renderFactory.AllocRenderTarget(target.Width, target.Height);
                RenderFrame(rt1, project, composition.frame1, frameRenderer, frameQuality);
                var bitmap1 = renderFactory.AllocBitmap(target.Width, target.Height);
                rt1.Copy(bitmap1);
                renderFactory.Free(rt1);

                var rt2 = renderFactory.AllocRenderTarget(target.Width, target.Height);
                RenderFrame(rt2, project, composition.frame2, frameRenderer, frameQuality);
                var bitmap2 = renderFactory.AllocBitmap(target.Width, target.Height);
                rt2.Copy(bitmap2);
                renderFactory.Free(rt2);

                var rtResult = renderFactory.AllocRenderTarget(target.Width, target.Height);

                RenderTransition(rtResult, bitmap1, bitmap2, composition.transition, composition.t);

                renderFactory.Free(bitmap1);
                renderFactory.Free(bitmap2);

                // Both snapshots are freed before the blended result is copied to the GDI bitmap
                // and returned to the pool.
                GDIInterop.CopyToGDI(rtResult, target);
                renderFactory.Free(rtResult);
            }
        }

        private static void RenderTransition(IRenderTarget rt, 
            IBitmap frame1, 
            IBitmap frame2, 
            TransitionType transition, 
            double t)
        {
            // Crossfade and the two wipes receive t unchanged; None and any unlisted value draw
            // nothing into rt.
            switch (transition)
            {
                case TransitionType.None:
                default:
                    break;
                case TransitionType.Crossfade:
                    TransitionRenderers.RenderCrossfade(rt, frame1, frame2, t);
                    break;
                case TransitionType.WipeLeftToRight:
                    TransitionRenderers.RenderWipeLeftToRight(rt, frame1, frame2, t);
                    break;
                case TransitionType.WipeRightToLeft:
                    TransitionRenderers.RenderWipeRightToLeft(rt, frame1, frame2, t);
                    break;
            }
        }

        private static void RenderFrame(
            IRenderTarget target,
            Project project,
            FrameLocation frameLocation, 
            StoredRenderer frameRenderer,
            FrameQuality frameQuality)
        {
            // A null frame location yields a black frame, wrapped in its own Begin and End,
            // instead of a call to StoredRenderer.
            if (frameLocation == null)
            {
                target.Begin();
                target.Clear(System.Windows.Media.Colors.Black);
                target.End();
                return;
            }
            frameRenderer.RenderStored(target, project, frameLocation.clip, frameLocation.frameIndex, frameQuality);
        }
    }
}
