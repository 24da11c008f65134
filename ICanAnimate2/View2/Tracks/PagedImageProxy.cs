using System;
using dsw = System.Drawing;
using img = System.Windows.Media.Imaging;
using ICanAnimate2.View;
using wpfm = System.Windows.Media;

namespace ICanAnimate2.View2.Tracks
{
	/// <summary>
	/// Just bridges the concept of the IPagedImageProvider used throughout the UI, to the track view model.
	/// </summary>
	public class PagedImageProxy: IPagedImageProvider
	{
		/// <summary>
		/// Width of the source bitmap.
		/// </summary>
		public int SourceWidth { get; set; }

		/// <summary>
		/// Height of the source bitmap.
		/// </summary>
		public int SourceHeight { get; set; }

		/// <summary>
		/// Raised when the source image has changed.
		/// </summary>
		public event EventHandler InvalidateImage;

		/// <summary>
		/// Fills the given bitmap with a portion of the source image.
		/// </summary>
		/// <param name="page">System.Drawing.Bitmap</param>
		/// <param name="xOffset">x position of the top left corner of the bitmap within the source image.</param>
		/// <param name="yOffset">y position of the top left corner of the bitmap within the source image.</param>
		public void FillPage(
			dsw.Bitmap page, 
			int xOffset, 
			int yOffset)
		{
			// With no action supplied, the page is left untouched.
			if (fillPageAction != null)
			{
				fillPageAction(page, xOffset, yOffset);
			}
		}

		/// <summary>
		/// The constructor does not set SourceWidth and SourceHeight. They stay 0 until a caller
		/// assigns them.
		/// </summary>
		public PagedImageProxy(Action<dsw.Bitmap, int, int> fillPageAction)
		{
			this.fillPageAction = fillPageAction;
		}

		Action<dsw.Bitmap, int, int> fillPageAction;

		/// <summary>
		/// Just lets us know the source image was updated.
		/// </summary>
		public void OnInvalidateImage()
		{
			// The event is raised with null arguments, so handlers must not read e.
			if (InvalidateImage != null)
			{
				InvalidateImage(this, null);
			}
		}
	}
}
