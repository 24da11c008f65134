/*
 * A WPF BitmapSource whose pixels come from a GDI+ render callback each time WPF calls CopyPixels,
 * so content is produced on demand rather than stored. It reports a fixed size, 96 dpi, Bgr32 and
 * no palette; the GDI+ bitmap is Format32bppRgb, which uses the same four bytes per pixel, so rows
 * copy byte for byte.
 */
using System;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using DrawingInt32Rect = System.Drawing.Rectangle;
using WpfInt32Rect = System.Windows.Int32Rect;

namespace ICanAnimate2.ViewModel
{
	public class ProxyBitmapSource : BitmapSource
	{
		int pixelWidth, pixelHeight;
		Action<Bitmap> render;

		public override event EventHandler<ExceptionEventArgs> DecodeFailed;

		/// <summary>
		/// CreateInstanceCore uses this, giving a 320x200 instance with no callback.
		/// </summary>
		public ProxyBitmapSource()
			: this(320, 200, null)
		{ }

		public ProxyBitmapSource(int pixelWidth, int pixelHeight, Action<Bitmap> render)
		{
			this.pixelWidth = pixelWidth;
			this.pixelHeight = pixelHeight;
			this.render = render;
		}

		/// <summary>
		/// Freezable cloning calls this; the new instance has default size and no callback.
		/// </summary>
		protected override Freezable CreateInstanceCore()
		{
			return new ProxyBitmapSource();
		}

		public override System.Windows.Media.PixelFormat Format
		{
			get { return PixelFormats.Bgr32; }
		}

		public override int PixelWidth
		{
			get { return pixelWidth; }
		}

		public override int PixelHeight
		{
			get { return pixelHeight; }
		}

		public override double DpiX
		{
			get { return 96.0; }
		}

		public override double DpiY
		{
			get { return 96.0; }
		}

		public override BitmapPalette Palette
		{
			get { return null; }
		}

		public override void CopyPixels(WpfInt32Rect sourceRect,
								   Array pixels,
								   int stride,
								   int offset)
		{
			// Without a callback the caller's pixel array is left as it was.
			if (render != null)
			{
				// A fresh bitmap is rendered for every call and disposed once its rows are copied.
				var instance = new Bitmap(pixelWidth, pixelHeight, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
				render(instance);

				var bits = instance.LockBits(new DrawingInt32Rect(0, 0, instance.Width, instance.Height), ImageLockMode.ReadOnly, instance.PixelFormat);
				
				// Copies only the requested rectangle, its first row to the caller's offset and each
				// next row one caller's stride further; a row is the rectangle's width times four
				// bytes, 133 pixels giving 532.
				for (int i = sourceRect.Y; i < (sourceRect.Y + sourceRect.Height); i++)
				{
					// Source rows are addressed with the bitmap's own stride; on row 3 at X = 10
					// with stride 532 the start is 3*532 + 40 = 1636 bytes.
					var srcPtr = IntPtr.Add(bits.Scan0, (i * bits.Stride) + (sourceRect.X * 4));
					var destPtr = ((i - sourceRect.Y) * stride) + offset;
					var rowBytes = sourceRect.Width * 4;

					// The cast requires the caller's pixel array to be a byte array.
					Marshal.Copy(srcPtr, (byte[])pixels, destPtr, rowBytes);
				}

				instance.Dispose();
			}
		}
	}
}
