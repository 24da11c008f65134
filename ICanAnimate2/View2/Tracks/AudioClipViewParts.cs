using wpf = System.Windows.Controls;

namespace ICanAnimate2.View2.Tracks
{
	/// <summary>
	/// Pairs one clip's list box item with the proxy that supplies its paged image.
	/// </summary>
	public class AudioClipViewParts
	{
		/// <summary>
		/// Handles all of the actual UI of the audio clip.
		/// </summary>
		public wpf.ListBoxItem ListBoxItem;

		public PagedImageProxy ImageProxy;
	}
}
