using System.Windows;
using System.Windows.Media;
using Drawing2D;

namespace ICanAnimate2.Rendering
{
    /// <summary>
    /// Draws a transition from one rendered frame to the next into a target that has not been
    /// begun; t runs from 0 (all of from) to 1 (all of to). Both bitmaps have the target's size.
    /// </summary>
    public static class TransitionRenderers
    {
        public static void RenderCrossfade(IRenderTarget target, IBitmap from, IBitmap to, double t)
        {
            var bounds = new Rect(0, 0, target.PixelWidth, target.PixelHeight);
            target.Begin();
            target.Clear(Colors.Black);
            target.DrawRectangle(bounds, new Drawing2D.TextureBrush(from));
            target.DrawRectangle(bounds, new Drawing2D.TextureBrush(to) { Alpha = t });
            target.End();
        }

        /// <summary>
        /// The next frame uncovers the previous one from the left edge; at t = 0.25 on a 640-pixel
        /// target its left 160 pixels show.
        /// </summary>
        public static void RenderWipeLeftToRight(IRenderTarget target, IBitmap from, IBitmap to, double t)
        {
            RenderWipe(target, from, to, new Rect(0, 0, target.PixelWidth * t, target.PixelHeight));
        }

        /// <summary>
        /// The next frame uncovers the previous one from the right edge.
        /// </summary>
        public static void RenderWipeRightToLeft(IRenderTarget target, IBitmap from, IBitmap to, double t)
        {
            RenderWipe(target, from, to, new Rect(target.PixelWidth * (1 - t), 0, target.PixelWidth * t, target.PixelHeight));
        }

        /// <summary>
        /// Draws from over the whole target and the same area of to over the revealed part, so the
        /// next frame is uncovered in place rather than squeezed.
        /// </summary>
        private static void RenderWipe(IRenderTarget target, IBitmap from, IBitmap to, Rect revealed)
        {
            target.Begin();
            target.Clear(Colors.Black);
            target.DrawRectangle(new Rect(0, 0, target.PixelWidth, target.PixelHeight), new Drawing2D.TextureBrush(from));
            if (revealed.Width > 0)
            {
                target.DrawRectangle(revealed, new Drawing2D.TextureBrush(to) { SourceRect = revealed });
            }
            target.End();
        }
    }
}
