using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ICanAnimate2.ReactiveModel;

namespace ICanAnimate2.Model
{
    public abstract class DrawingObject
    {
        private SortedDictionary<int, DrawingKeyFrame> keyFrames = new SortedDictionary<int, DrawingKeyFrame>();

        public SortedDictionary<int, DrawingKeyFrame> KeyFrames
        {
            get { return keyFrames; }
        }

        public abstract DrawingObject Copy();

        protected abstract bool HitTestObjectSpace(Point point);
        public abstract Rect DrawingSpaceBounds(int frame);
        public abstract IList<Point> Handles();
        public abstract void MoveHandle(int handleIndex, Vector offset);

        public DrawingObject()
        {
            HasLine = new Value<bool>(true);
            LineWidth = new Value<double>(2);
            LineColor = new Value<Color>(Colors.Black);
            FillType = new Value<FillType>(Model.FillType.Color);
            FillColor = new Value<Color>(Colors.White);
            ImageResource = new Value<ProjectResource>(null);
            FrameSpan = 1;
        }

        protected virtual void CopyMembers(DrawingObject result)
        {
            result.keyFrames = new SortedDictionary<int, DrawingKeyFrame>();
            foreach (var entry in keyFrames)
                result.keyFrames.Add(entry.Key, entry.Value);
            result.StartFrame = StartFrame;
            result.frameSpan = frameSpan;
            result.HasLine.Current = HasLine.Current;
            result.LineColor.Current = LineColor.Current;
            result.LineWidth.Current = LineWidth.Current;
            result.FillType.Current = FillType.Current;
            result.FillColor.Current = FillColor.Current;
            result.ImageResource.Current = ImageResource.Current;
        }

        public DrawingKeyFrame GetKeyFrame(int frame)
        {
            if (keyFrames.Count == 0)
                return DrawingKeyFrame.Identity;
            if (keyFrames.Count == 1)
                return keyFrames.First().Value;
            if (frame <= keyFrames.First().Key)
                return keyFrames.First().Value;
            if (frame >= keyFrames.Last().Key)
                return keyFrames.Last().Value;
            if (keyFrames.ContainsKey(frame))
                return keyFrames[frame];
            var previous = keyFrames.Where(x => x.Key <= frame).Max(x => x.Key);
            var next = keyFrames.Where(x => x.Key > frame).Min(x => x.Key);
            double t = (frame - previous) / (double) (next - previous);
            return DrawingKeyFrame.Interpolate(keyFrames[previous], keyFrames[next], t);
        }

        public Value<bool> HasLine { get; set; }
        public Value<double> LineWidth { get; set; }
        public Value<Color> LineColor { get; set; }
        public Value<Model.FillType> FillType { get; set; }
        public Value<Color> FillColor { get; set; }
        public Value<ProjectResource> ImageResource { get; set; }

        public bool ShowOnFrame(int frame)
        {
            return frame >= StartFrame && frame - StartFrame < FrameSpan;
        }

        public int StartFrame { get; set; }

        private int frameSpan;

        public int FrameSpan
        {
            get { return frameSpan; }
            set
            {
                if (value < frameSpan)
                {
                    // Keep the interpolated state at the new last frame
                    // before trimming key frames beyond the frame span.
                    keyFrames[StartFrame + value - 1] = GetKeyFrame(StartFrame + value - 1);
                }
                frameSpan = value;
                keyFrames.Where(x => x.Key - StartFrame >= FrameSpan).ToList().ForEach(x => keyFrames.Remove(x.Key));
            }
        }

        public bool HitTest(Point drawingSpacePoint, int frame)
        {
            var drawingMatrix = GetKeyFrame(frame).GetMatrix();
            drawingMatrix.Invert();
            return HitTestObjectSpace(Point.Multiply(drawingSpacePoint, drawingMatrix));
        }

        public static DrawingObject BackgroundImageFromResource(ProjectResource imageResource)
        {
            var bgObject = PathObject.CreateRectangle();
            bgObject.KeyFrames[0] = new DrawingKeyFrame(new Vector(-1.33, -1), new Vector(2.67, 2), 0, 0);
            bgObject.FrameSpan = int.MaxValue;
            bgObject.ImageResource.Current = imageResource;
            bgObject.FillType.Current = Model.FillType.Image;
            bgObject.HasLine.Current = false;
            return bgObject;
        }
    }
}
