/*
 * Draws the live view in two stages. Up to onionSkinLayers stored frames ending at frame are
 * composited, oldest first, into a result target. The live feed is then drawn into a second target
 * and blended over them, and the result is copied to the GDI bitmap. Both targets come from the
 * shared render factory and go back to it at the end; any exception is swallowed, leaving the
 * bitmap as it was.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows;
using Drawing2D;
using ICanAnimate2.Model;
using ImageProcessing;
using ImageFx = ImageProcessing.ImageFx;

namespace ICanAnimate2.Rendering
{
    public partial class LiveRenderer : IDisposable
    {
        private IRenderFactory renderFactory;
        private StoredRenderer storedRenderer;

        public LiveRenderer(
            IRenderFactory renderFactory,
            IFrameProvider frameProvider,
            Func<string, TimeSpan, Bitmap> getVideoFrame)
        {
            this.renderFactory = renderFactory;
            this.storedRenderer = new StoredRenderer(renderFactory, frameProvider, getVideoFrame);
        }

        public void Dispose()
        {
        }


        public void RenderLive(
            Bitmap target, 
            Project project, 
            Clip clip,
            int frame,
            int onionSkinLayers,
            LiveFeedData liveFeed)
        {
            try
            {
                if (renderFactory.CanRender())
                {
                    var resultRT = renderFactory.AllocRenderTarget(target.Width, target.Height);
                    var layerRT = renderFactory.AllocRenderTarget(target.Width, target.Height);
                    // Clamps to the frames that exist: frame 2 with 5 layers gives 3, so the loop
                    // runs over frames 0, 1 and 2.
                    onionSkinLayers = Math.Min(onionSkinLayers, (frame + 1));
                    var first = true;
                    for (int onionFrame = frame - (onionSkinLayers - 1); onionFrame <= frame; onionFrame++)
                    {
                        storedRenderer.RenderStored(layerRT, project, clip, onionFrame, FrameQuality.Preview);                            

                        // The oldest layer is drawn opaque and each later one at half alpha, so
                        // with three layers the newest shows at 50% and the two older ones at 25%
                        // each.
                        Blit(layerRT, resultRT, first ? 1.0f : 0.5f);
                        first = false;
                    }

                    // Pooled targets keep their last user's pixels; with no onion layers nothing
                    // has drawn into them, so the layer starts black and hides the stale result.
                    if (onionSkinLayers == 0)
                    {
                        layerRT.Begin();
                        layerRT.Clear(System.Windows.Media.Colors.Black);
                        layerRT.End();
                    }

                    RenderLive(layerRT, liveFeed);

                    // With no onion layers the feed is drawn fully opaque, so it covers the result;
                    // otherwise the feed opacity applies.
                    Blit(layerRT, resultRT, onionSkinLayers == 0 ? 1.0f : (float)liveFeed.Opacity);
                    
                    GDIInterop.CopyToGDI(resultRT, target);

                    renderFactory.Free(layerRT);
                    renderFactory.Free(resultRT);
                }
            }
            catch
            {
            }
        }
      

        private void Blit( IRenderTarget from, IRenderTarget to, float alpha)
        {
            // The frame is copied through a pooled bitmap because the texture brush draws from an
            // IBitmap, not from a render target; the bitmap is freed after the draw.
            var intermediate = renderFactory.AllocBitmap(from.PixelWidth, from.PixelHeight);
            from.Copy(intermediate);

            to.Begin();
            to.DrawRectangle(
                new Rect(0, 0, to.PixelWidth, to.PixelHeight), 
                new Drawing2D.TextureBrush(intermediate){Alpha = alpha});
            to.End();
            renderFactory.Free(intermediate);
        }
    }
}
