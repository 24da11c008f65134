/*
 * Plain data holders for one live-feed composite: the feed image with its opacity and transform,
 * plus the chroma-key tolerance, smoothing and key colour, all read by LiveRenderer.
 */
using System.Windows.Media;
using System.Drawing;

using ICanAnimate2.Model;

namespace ICanAnimate2.Rendering
{
    public class LiveFeedData
    {
        public Bitmap Image { get; set; }
        public double Opacity { get; set; }
        public CaptureFeedTransform Transform { get; set; }
        public RenderChromaKeySettings ChromaKeySettings { get; set; }

        public LiveFeedData()
        {
            // Transform starts as CaptureFeedTransform.None; the other properties keep their
            // defaults, so Image and ChromaKeySettings start null.
            Transform = CaptureFeedTransform.None;
        }
    }

    public class RenderChromaKeySettings
    {
        public double Tolerance { get; set; }
        public double Smoothing { get; set; }
        public System.Windows.Media.Color Color { get; set; }

        public RenderChromaKeySettings(
            double tolerance,
            double smoothing,
            System.Windows.Media.Color color)
        {
            Tolerance = tolerance;
            Smoothing = smoothing;
            Color = color;
        }
    }
}
