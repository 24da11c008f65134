using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Controls;

namespace ICanAnimate2.View2
{
	/// <summary>
	/// A pool of WriteableBitmaps. A bitmap handed out during one render is not handed out again
	/// until the next StartFrame.
	/// </summary>
	public class WpfBitmapCache
	{
		public WpfBitmapCache(System.Windows.Media.PixelFormat pixelFormat)
		{
			this.pixelFormat = pixelFormat;
		}

		PixelFormat pixelFormat;
		List<WriteableBitmap> allocated = new List<WriteableBitmap>();
		List<WriteableBitmap> freed = new List<WriteableBitmap>();

		/// <summary>
		/// Called at the start of a frame.  This deems all bitmaps returned from previous frames available to be re-used.
		/// </summary>
		public void StartFrame()
		{
			// Bitmaps left unused in the previous render are dropped here, so the pool holds no
			// more than one render's worth.
			freed.Clear();
			freed.AddRange(allocated);
			allocated.Clear();
		}

		/// <summary>
		/// Allocates a WriteAbleBitmap
		/// </summary>
		public WriteableBitmap Alloc(int width, int height)
		{
			// Only an exact pixel size match is reused. Otherwise a new 96-dpi bitmap is created.
			WriteableBitmap wb = freed.FirstOrDefault(x => x.PixelWidth == width && x.PixelHeight == height);
			if (wb != null)
			{
				freed.Remove(wb);
				allocated.Add(wb);
				return wb;
			}
			else
			{
				wb = new WriteableBitmap(width, height, 96, 96, pixelFormat, null);
				allocated.Add(wb);
				return wb;
			}
		}
	}
}
