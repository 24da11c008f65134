/*
 * Fits the project's aspect ratio inside 640x480 and returns it in whole pixels.
 */
using System.Drawing;
using ICanAnimate2.Model;
using System.Reactive.Linq;
using System.Windows;
using ICanAnimate2.Imaging;
using System.Windows.Threading;
using MvvmLib;

namespace ICanAnimate2.ViewModel
{
	public static class ViewModelHelpers
	{
		private static readonly System.Windows.Size BaseRenderTargetSize = new System.Windows.Size(640, 480);

		public static System.Drawing.Size GetRenderTargetSize(Project project)
		{
			var shrunkSize = BaseRenderTargetSize.ShrinkToAspect(project.AspectRatio.Current.AsSize());
			// The casts truncate fractions, so a height of 426.67 becomes 426.
			return new System.Drawing.Size((int)shrunkSize.Width, (int)shrunkSize.Height);
		}
	}
}
