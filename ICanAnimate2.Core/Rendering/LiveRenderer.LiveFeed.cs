using System.Windows;
using Drawing2D;
using ImageFx = ImageProcessing.ImageFx;

namespace ICanAnimate2.Rendering
{
    public partial class LiveRenderer
    {
        /// <summary>
        /// Draws the camera image over the target, filling it as the stored frames do and flipped
        /// by the feed's transform. With chroma key settings the key colour is cut out, so what the
        /// target already holds (the newest stored frame, or black) shows through.
        /// </summary>
        private void RenderLive(IRenderTarget target, LiveFeedData liveFeed)
        {
            var image = renderFactory.AllocBitmap(liveFeed.Image.Width, liveFeed.Image.Height);
            GDIInterop.CopyFromGDI(liveFeed.Image, image);

            TextureBrushBase brush;
            var chromaKey = liveFeed.ChromaKeySettings;
            if (chromaKey != null)
            {
                brush = new ChromaKeyBrush(image)
                {
                    Tolerance = chromaKey.Tolerance,
                    Smoothing = chromaKey.Smoothing,
                    KeyColor = chromaKey.Color
                };
            }
            else
            {
                brush = new Drawing2D.TextureBrush(image);
            }
            brush.SourceRect = ImageFx.FillSourceRect(image.Width, image.Height, target.PixelWidth, target.PixelHeight);
            brush.TextureTransform = ImageFx.TransformMatrix(liveFeed.Transform);

            target.Begin();
            target.DrawRectangle(new Rect(0, 0, target.PixelWidth, target.PixelHeight), brush);
            target.End();
            renderFactory.Free(image);
        }
    }
}
