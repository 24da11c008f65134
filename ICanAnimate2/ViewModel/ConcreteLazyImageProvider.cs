/*
 * Adapts a render callback to ILazyFrameProvider: GetImage fills the caller's bitmap through the
 * callback (nothing when it is null), and Invalidate raises Invalidated.
 */
using System;
using System.Drawing;
using ICanAnimate2.View;

namespace ICanAnimate2.ViewModel
{
	public class ConcreteLazyImageProvider : ILazyFrameProvider
	{
		Action<Bitmap> render;

		public ConcreteLazyImageProvider(Action<Bitmap> render)
		{
			this.render = render;
		}
		
		public event EventHandler Invalidated;

		public void Invalidate()
		{
			if (Invalidated != null) Invalidated(this, null);
		}

		public void GetImage(Bitmap buffer)
		{
			if (render != null) render(buffer);
		}
	}
}
