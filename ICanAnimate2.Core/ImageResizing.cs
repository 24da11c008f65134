using System.Drawing;

namespace ICanAnimate2
{
    public static class ImageResizing
    {
        /// <summary>
        /// One side always equals its bound and the other follows the image's aspect ratio,
        /// truncated to int. Example: bounds 300x200 (1.5), image 100x50 (2.0) gives 400x200.
        /// </summary>
        public static Bitmap ResizeKeepAspect(Bitmap image, Size bounds)
        {
            var size = new Size();
            {
                float ratio = (float)bounds.Width / (float)bounds.Height;
                float aspectRatio = (float)image.Width / (float)image.Height;

                if (ratio > aspectRatio)
                {
                    //bounding box has a larger ratio than image so it's height needs to be bigger 
                    size.Width = bounds.Width;
                    size.Height = (int)((float)bounds.Width / aspectRatio);
                }
                else
                {
                    //bounding box has a smaller ratio than image so it's width needs to be bigger
                    size.Height = bounds.Height;
                    size.Width = (int)((float)bounds.Height * aspectRatio);
                }
            }
            // 24bpp RGB whatever the source, as Graphics can't draw into a palette (indexed) format.
            // The caller owns the returned bitmap, and the input is not disposed.
            Bitmap resized = new Bitmap(size.Width, size.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            using (Graphics graphics = Graphics.FromImage(resized))
            {
                graphics.DrawImage(image, 0, 0, size.Width, size.Height);
            }
            return resized;
        }
    }
}
