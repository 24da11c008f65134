using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ICanAnimate2.Imaging
{
    /// <summary>
    /// Copies System.Drawing bitmaps into WPF bitmaps.
    /// </summary>
    public static class BitmapInterop
    {
        /// <summary>
        /// A frozen Bgra32 copy of bitmap; bitmap may be disposed afterwards.
        /// </summary>
        public static BitmapSource ToBitmapSource(this Bitmap bitmap)
        {
            var data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            try
            {
                var source = BitmapSource.Create(bitmap.Width, bitmap.Height, 96, 96, PixelFormats.Bgra32, null,
                    data.Scan0, data.Stride * bitmap.Height, data.Stride);
                source.Freeze();
                return source;
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }

        /// <summary>
        /// Copies the 32-bit pixels of source into target, which has the same size and a 32-bit
        /// format (Bgr32 or Bgra32).
        /// </summary>
        public static void CopyPixels32(this Bitmap source, WriteableBitmap target)
        {
            var data = source.LockBits(new Rectangle(0, 0, source.Width, source.Height), ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            try
            {
                target.WritePixels(new Int32Rect(0, 0, source.Width, source.Height), data.Scan0, data.Stride * source.Height, data.Stride);
            }
            finally
            {
                source.UnlockBits(data);
            }
        }
    }
}
