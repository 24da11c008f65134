using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using Drawing2D;
using ICanAnimate2.Model;

namespace ICanAnimate2.Rendering.TrackRenderers
{
    /// <summary>
    /// Draws the drawing objects shown on a frame, in the track's order so later objects cover
    /// earlier ones. They are drawn with GDI into a pooled bitmap, as the titles are, and that
    /// bitmap is laid over the render target.
    /// </summary>
    public class DrawingTrackRenderer : IDisposable
    {
        IRenderFactory factory;
        LRUPool<BufferSizeKey, Bitmap> gdiBitmapPool;
        // Imported images by file, null for one that can't be loaded.
        LRUCache<string, Bitmap> images;

        public DrawingTrackRenderer(IRenderFactory factory, LRUPool<BufferSizeKey, Bitmap> gdiBitmapPool)
        {
            this.factory = factory;
            this.gdiBitmapPool = gdiBitmapPool;
            images = new LRUCache<string, Bitmap>(CacheSettings.DrawingRendererImageCacheCapacity,
                LoadImage,
                (file, image) => image == null ? 0 : (long)image.Width * image.Height * 4);
        }

        public void Dispose()
        {
            images.Flush();
        }

        static Bitmap LoadImage(string file)
        {
            try
            {
                // Copied so that the file is not kept open.
                using (var image = Image.FromFile(file))
                {
                    return new Bitmap(image);
                }
            }
            catch
            {
                return null;
            }
        }

        public void Render(IRenderTarget target, Project project, DrawingTrack track, int frame)
        {
            var objects = track.Objects.Where(x => x.ShowOnFrame(frame)).ToList();
            if (!objects.Any())
                return;

            var bmp = gdiBitmapPool.Alloc(new BufferSizeKey(target.PixelWidth, target.PixelHeight));
            using (var gfx = Graphics.FromImage(bmp))
            {
                // SourceCopy makes Clear overwrite the pooled bitmap's old pixels.
                gfx.CompositingMode = CompositingMode.SourceCopy;
                gfx.Clear(Color.Transparent);
                gfx.CompositingMode = CompositingMode.SourceOver;
                gfx.SmoothingMode = SmoothingMode.AntiAlias;

                foreach (var drawingObject in objects)
                {
                    RenderObject(gfx, drawingObject, frame, DrawingToPixels(bmp.Width, bmp.Height), bmp.Height);
                }
            }

            var d2dBmp = factory.AllocBitmap(bmp.Width, bmp.Height);
            GDIInterop.CopyFromGDI(bmp, d2dBmp);
            target.DrawRectangle(new System.Windows.Rect(0, 0, target.PixelWidth, target.PixelHeight), new Drawing2D.TextureBrush(d2dBmp));
            factory.Free(d2dBmp);
            gdiBitmapPool.Free(bmp);
        }

        /// <summary>
        /// Drawing space runs from -1 to 1 from top to bottom and from -aspect to aspect from left
        /// to right, so on a 640x480 target (0, 0) is the centre (320, 240).
        /// </summary>
        static System.Windows.Media.Matrix DrawingToPixels(int width, int height)
        {
            var matrix = new System.Windows.Media.Matrix();
            matrix.Translate((double)width / height, 1);
            matrix.Scale(height / 2.0, height / 2.0);
            return matrix;
        }

        /// <summary>
        /// Line widths are given against a 480-pixel-tall frame and scaled to the target, as the
        /// titles' font heights are.
        /// </summary>
        void RenderObject(Graphics gfx, DrawingObject drawingObject, int frame, System.Windows.Media.Matrix drawingToPixels, int height)
        {
            using (var path = ObjectSpacePath(drawingObject))
            {
                if (path.PointCount == 0)
                    return;
                var objectBounds = path.GetBounds();
                var toPixels = drawingObject.GetKeyFrame(frame).GetMatrix();
                toPixels.Append(drawingToPixels);
                path.Transform(ToGdi(toPixels));

                if (drawingObject.FillType.Current == FillType.Color)
                {
                    using (var brush = new SolidBrush(ToGdi(drawingObject.FillColor.Current)))
                    {
                        gfx.FillPath(brush, path);
                    }
                }
                else if (drawingObject.FillType.Current == FillType.Image && drawingObject.ImageResource.Current != null)
                {
                    var image = images.Get(drawingObject.ImageResource.Current.AbsolutePath);
                    if (image != null)
                    {
                        // The image spans the object's own bounds, then moves with the object.
                        var imageToPixels = new System.Windows.Media.Matrix(
                            objectBounds.Width / image.Width, 0, 0, objectBounds.Height / image.Height,
                            objectBounds.X, objectBounds.Y);
                        imageToPixels.Append(toPixels);
                        using (var brush = new System.Drawing.TextureBrush(image))
                        {
                            brush.WrapMode = WrapMode.Clamp;
                            brush.Transform = ToGdi(imageToPixels);
                            gfx.FillPath(brush, path);
                        }
                    }
                }

                if (drawingObject.HasLine.Current)
                {
                    using (var pen = new Pen(ToGdi(drawingObject.LineColor.Current), (float)(drawingObject.LineWidth.Current * height / 480.0)))
                    {
                        pen.LineJoin = LineJoin.Round;
                        pen.StartCap = LineCap.Round;
                        pen.EndCap = LineCap.Round;
                        gfx.DrawPath(pen, path);
                    }
                }
            }
        }

        /// <summary>
        /// The object's outline before its key frame is applied: the unit square's inscribed
        /// ellipse, the text laid out at TextObject.Height as MeasureString measures it, or the
        /// path's segments, closed when the path is.
        /// </summary>
        static GraphicsPath ObjectSpacePath(DrawingObject drawingObject)
        {
            var path = new GraphicsPath();
            if (drawingObject is EllipseObject)
            {
                var bounds = EllipseObject.BoundingRect;
                path.AddEllipse((float)bounds.X, (float)bounds.Y, (float)bounds.Width, (float)bounds.Height);
            }
            else if (drawingObject is TextObject)
            {
                var text = (TextObject)drawingObject;
                var family = MeasureString.GetFontFamilyOrDefault(text.FontFamily.Current);
                var style = MeasureString.GetValidStyle(family, FontStyle.Regular);
                if (style == null)
                {
                    family = FontFamily.GenericSansSerif;
                    style = FontStyle.Regular;
                }
                if (!string.IsNullOrEmpty(text.Text))
                {
                    path.AddString(text.Text, family, (int)style.Value, (float)TextObject.Height, new PointF(0, 0), StringFormat.GenericTypographic);
                }
            }
            else if (drawingObject is PathObject)
            {
                var pathObject = (PathObject)drawingObject;
                var last = ToGdi(pathObject.StartPoint);
                foreach (var segment in pathObject.Segments)
                {
                    if (segment is BezierPathSegment)
                    {
                        var bezier = (BezierPathSegment)segment;
                        path.AddBezier(last, ToGdi(bezier.Control1), ToGdi(bezier.Control2), ToGdi(bezier.EndPoint));
                    }
                    else
                    {
                        path.AddLine(last, ToGdi(segment.EndPoint));
                    }
                    last = ToGdi(segment.EndPoint);
                }
                if (pathObject.IsClosed)
                {
                    path.CloseFigure();
                }
            }
            return path;
        }

        static PointF ToGdi(System.Windows.Point point)
        {
            return new PointF((float)point.X, (float)point.Y);
        }

        static Color ToGdi(System.Windows.Media.Color color)
        {
            return Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        static System.Drawing.Drawing2D.Matrix ToGdi(System.Windows.Media.Matrix m)
        {
            return new System.Drawing.Drawing2D.Matrix((float)m.M11, (float)m.M12, (float)m.M21, (float)m.M22,
                                                       (float)m.OffsetX, (float)m.OffsetY);
        }
    }
}
