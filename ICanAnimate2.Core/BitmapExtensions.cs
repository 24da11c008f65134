/*
 * Extension methods for System.Drawing bitmaps: GetBitsPerPixel maps the pixel format to bits per
 * pixel, and GetImageBytes uses that to estimate the size of the raw pixel data.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace ICanAnimate2
{
    public static class BitmapExtensions
    {
        public static int GetBitsPerPixel(this Bitmap bmp)
        {
            switch (bmp.PixelFormat)
            {
                case PixelFormat.Canonical:
                    return 32;

                case PixelFormat.Format16bppArgb1555:
                    return 16;

                case PixelFormat.Format16bppGrayScale:
                    return 16;
                
                case PixelFormat.Format16bppRgb555:
                    return 16;

                case PixelFormat.Format16bppRgb565:
                    return 16;

                case PixelFormat.Format1bppIndexed:
                    return 1;

                case PixelFormat.Format24bppRgb:
                    return 24;

                case PixelFormat.Format32bppArgb:
                    return 32;

                case PixelFormat.Format32bppPArgb:
                    return 32;

                case PixelFormat.Format32bppRgb:
                    return 32;

                case PixelFormat.Format48bppRgb:
                    return 48;

                case PixelFormat.Format4bppIndexed:
                    return 4;

                case PixelFormat.Format64bppArgb:
                    return 64;

                case PixelFormat.Format64bppPArgb:
                    return 64;

                case PixelFormat.Format8bppIndexed:
                    return 8;

            }

            // Any pixel format not listed above gives 0, which makes GetImageBytes return 0 as
            // well.
            return 0;
        }

        public static long GetImageBytes(this Bitmap bmp)
        {
            // Widening to long before multiplying keeps large images from overflowing int.
            // Dividing by 8 before multiplying by the height truncates each row, and row padding
            // to the stride is not counted; 1920x1080 at 24bpp gives 1920*24/8*1080 = 6,220,800.
            return (long)bmp.Width * (long)bmp.GetBitsPerPixel() / 8 * bmp.Height;
        }
    }
}
