using System;
using wpf = System.Windows.Controls;

namespace ICanAnimate2.View2.Tracks
{
	/// <summary>
	/// A plain holder for one audio track's list box, its adorner and the actions that show and
	/// remove it. It runs no logic itself.
	/// </summary>
	public class AudioTrackViewParts
	{
		public bool SuspendSelectionEvents = false;

		public wpf.ListBox ListBox;

		public SolidRectAdorner Adorner;

		/// <summary>
		/// Shows the solid white adorner that indicates we're presently dragging the track over a given list box.
		/// </summary>
		public Action CreateAdorner;

		/// <summary>
		/// Removes the solid white adorner that indicats we're dragging the track over a list box.
		/// </summary>
		public Action RemoveAdorner;
	}
}
