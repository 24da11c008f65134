using System.Windows;

namespace ICanAnimate2.Imaging
{
    public static class SizeExtensions
    {
        /// <summary>
        /// The largest size with the aspect ratio of aspect that fits inside bounds. Example:
        /// bounds 640x480, aspect 16x9 gives 640x360.
        /// </summary>
        public static Size ShrinkToAspect(this Size bounds, Size aspect)
        {
            double ratio = aspect.Width / aspect.Height;
            if (bounds.Width / bounds.Height > ratio)
                return new Size(bounds.Height * ratio, bounds.Height);

            return new Size(bounds.Width, bounds.Width / ratio);
        }

        /// <summary>
        /// The smallest size with the aspect ratio of aspect that covers bounds. Example: bounds
        /// 640x480, aspect 16x9 gives 853.3x480.
        /// </summary>
        public static Size GrowToAspect(this Size bounds, Size aspect)
        {
            double ratio = aspect.Width / aspect.Height;
            if (bounds.Width / bounds.Height > ratio)
                return new Size(bounds.Width, bounds.Width / ratio);

            return new Size(bounds.Height * ratio, bounds.Height);
        }
    }
}
