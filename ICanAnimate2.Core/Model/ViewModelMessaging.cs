using System;
using System.Windows.Media;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Controls;
using ICanAnimate2.Model;
using System.Reactive.Linq;

namespace ICanAnimate2.Model
{
	/// <summary>
	/// Hub that views use to signal each other; every stream is a Subject, so subscribers only see
	/// messages sent after they subscribe.
	/// </summary>
	public class ViewModelMessaging
	{
		private readonly Subject<Unit> stopPlayback = new Subject<Unit>();
		private readonly Subject<Tuple<Track, int>> thumbInvalidated = new Subject<Tuple<Track, int>>();
		private readonly Subject<Unit> frameCaptured = new Subject<Unit>();

		public IObservable<Unit> StopPlayback
		{
			get { return stopPlayback; }
		}

		/// <summary>
		/// Carries the track and frame index whose thumbnail must be redrawn.
		/// </summary>
		public IObservable<Tuple<Track, int>> ThumbInvalidated
		{
			get { return thumbInvalidated; }
		}

		public IObservable<Unit> FrameCaptured
		{
			get { return frameCaptured; }
		}

		/// <summary>
		/// These subjects are public and writable, so any holder can both publish and listen on
		/// them.
		/// </summary>
		public Subject<bool> RequestLivePickColor = new Subject<bool>();
		public Subject<Color> LiveColorPicked = new Subject<Color>();

		public Subject<Tuple<object, ColorPickType>> RequestStoredPickColor = new Subject<Tuple<object, ColorPickType>>();
		public Subject<Tuple<Color, object>> StoredColorPickChanged = new Subject<Tuple<Color, object>>();
		public Subject<Unit> StoredColorPickFinished = new Subject<Unit>();

		/// <summary>
		/// Subscribing here means any tab switch stops playback without the views having to know
		/// about tabs.
		/// </summary>
		public ViewModelMessaging(TabController tabController)
		{
			// Invoke StopAllPlayback if selected tab changes
			tabController.WhenTabChanges(StopAllPlayback);
		}

		/// <summary>
		/// Call this whenever a frame has been captured.
		/// </summary>
		public void NotifyFrameCaptured()
		{
			frameCaptured.OnNext(Unit.unit);
		}

		/// <summary>
		/// Call this to stop all playback (animation, audio, video).
		/// </summary>
		public void StopAllPlayback()
		{
			stopPlayback.OnNext(Unit.unit);
		}

		/// <summary>
		/// Call this if you change the bitmaps of a layer.
		/// </summary>
		public void InvalidateThumb(Track track, int frameIndex)
		{
			// Send this after changing a layer's bitmaps so thumbnails for that frame are rebuilt.
			thumbInvalidated.OnNext(new Tuple<Track,int>(track, frameIndex));
		}
	}
}
