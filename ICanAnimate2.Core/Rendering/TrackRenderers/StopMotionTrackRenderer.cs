using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Matrix = System.Windows.Media.Matrix;
using Drawing2D;
using ICanAnimate2.Model;
using ImageFx = ImageProcessing.ImageFx;

namespace ICanAnimate2.Rendering.TrackRenderers
{
    /// <summary>
    /// Draws the captured frame at a given index over the whole render target, filling it and
    /// flipped by the frame's transform. A frame with chroma key on has its key colour cut out and,
    /// when it has mask shapes, everything outside them too.
    /// </summary>
    public class StopMotionTrackRenderer : IDisposable
    {
        private IRenderFactory factory;
        private IFrameProvider frameProvider;

        public StopMotionTrackRenderer(IRenderFactory factory, IFrameProvider frameProvider)
        {
            this.factory = factory;
            this.frameProvider = frameProvider;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// An index past the track's frames, or a frame whose image can't be loaded, draws nothing.
        /// withoutAlpha draws the image as it was captured, with no chroma key or masks.
        /// </summary>
        public void Render(IRenderTarget target, Project project, StopMotionTrack track, int frame, FrameQuality quality, bool withoutAlpha)
        {
            if (frame < 0 || frame >= track.Frames.Count)
                return;
            var stored = track.Frames[frame];

            var image = frameProvider.GetFrame(project, stored, quality);
            if (image.IsNone)
                return;

            IBitmap texture;
            using (var imageRef = image.Value)
            {
                texture = factory.AllocBitmap(imageRef.Value.Width, imageRef.Value.Height);
                GDIInterop.CopyFromGDI(imageRef.Value, texture);
            }

            IBitmap mask = null;
            TextureBrushBase brush;
            var chromaKey = stored.ChromaKeySettings.Current;
            if (!withoutAlpha && chromaKey.Enabled)
            {
                var maskShapes = stored.MaskShapes.OfType<PolygonMaskShape>().Where(x => x.Points.Count >= 3).ToList();
                if (maskShapes.Any())
                {
                    mask = RenderMask(maskShapes, texture.Width, texture.Height);
                }
                brush = new ChromaKeyBrush(texture)
                {
                    Mask = mask,
                    Tolerance = chromaKey.Tolerance,
                    Smoothing = chromaKey.Smoothing,
                    KeyColor = chromaKey.Color
                };
            }
            else
            {
                brush = new Drawing2D.TextureBrush(texture);
            }
            brush.SourceRect = ImageFx.FillSourceRect(texture.Width, texture.Height, target.PixelWidth, target.PixelHeight);
            brush.TextureTransform = ImageFx.TransformMatrix(stored.FrameTransform);

            target.DrawRectangle(new Rect(0, 0, target.PixelWidth, target.PixelHeight), brush);

            factory.Free(texture);
            if (mask != null)
            {
                factory.Free(mask);
            }
        }

        /// <summary>
        /// Draws a frame's polygon masks opaque on a transparent bitmap of the image's size. The
        /// points are in the frame's drawing space, -1..1 from top to bottom and as far either
        /// side as the image's aspect reaches, the space the mask editor works in. The target is
        /// already begun, so the mask is drawn with GDI rather than in a second render target.
        /// </summary>
        private IBitmap RenderMask(List<PolygonMaskShape> shapes, int width, int height)
        {
            var toPixels = new Matrix();
            toPixels.Translate((double)width / height, 1);
            toPixels.Scale(height / 2.0, height / 2.0);

            var mask = factory.AllocBitmap(width, height);
            using (var bmp = new System.Drawing.Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            {
                using (var gfx = System.Drawing.Graphics.FromImage(bmp))
                {
                    gfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    foreach (var shape in shapes)
                    {
                        var points = shape.Points
                            .Select(x => Point.Multiply(x, toPixels))
                            .Select(x => new System.Drawing.PointF((float)x.X, (float)x.Y))
                            .ToArray();
                        gfx.FillPolygon(System.Drawing.Brushes.White, points);
                    }
                }
                GDIInterop.CopyFromGDI(bmp, mask);
            }
            return mask;
        }
    }
}
