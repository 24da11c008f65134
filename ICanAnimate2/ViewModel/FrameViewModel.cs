/*
 * Exposes one stop-motion frame to the timeline view as a thumbnail and a width that follows the
 * pixels-per-frame stream. When the queries report a thumbnail invalidation at this frame's
 * current index, the thumb renderer is told to invalidate that index and a new ProxyBitmapSource
 * is published, which renders only when WPF copies its pixels. Subscriptions go into the child's
 * dispose list, which Dispose releases.
 */
using System;
using System.Linq;
using ICanAnimate2.Model;
using ICanAnimate2.Imaging;
using ICanAnimate2.ReactiveModelView;
using System.Reactive.Linq;

namespace ICanAnimate2.ViewModel
{
	// A per-frame *non-changeable* Vm (only the width in may change)
	public class FrameViewModel : MvvmLib.ViewModelBase, IDisposable
	{
		FRPViewModel tempChildVm = new FRPViewModel();
		public FRPViewModel TempChildVM { get { return tempChildVm; } }

		internal Frame Frame { get; private set; }

		public double Width { get; private set; }

		public FrameViewModel(int frameId, IObservable<double> pixelsPerFrameStream, Project project, Clip clip, StopMotionTrack track, AppQueries queries, ApplicationModel appModel)
		{
			// The frame id must be present in idToIndex at construction, or this lookup throws.
			Frame = track.Frames[track.idToIndex[frameId]];

			var changed = queries.ThumbInvalidationsForTrack(track)
				.Where(x => x == track.Frames.IndexOf(Frame))
				.Select(x => true)
				.Prime(true);

			tempChildVm.AddToDisposeList(changed.Subscribe(x =>
				{
					// Skips invalidation once the frame id is no longer in the track.
					if (track.idToIndex.ContainsKey(frameId))
					{
						appModel.MediaRendering.ThumbRenderer.Invalidate(clip, track, track.idToIndex[frameId]);
					}
				}));

			Func<System.Windows.Media.Imaging.BitmapSource> makeSource = () =>
				new ProxyBitmapSource(133, 100, buffer => appModel.MediaRendering.ThumbRenderer.Render(project, clip, track, track.idToIndex[frameId], buffer));
			tempChildVm.RegisterOutput<System.Windows.Media.Imaging.BitmapSource>("BitmapSource", changed.Select(x => makeSource()));

			tempChildVm.AddToDisposeList(pixelsPerFrameStream.Subscribe(x => {
				Width = x;
				OnPropertyChanged("Width");
			}));
		}

		public void Dispose()
		{
			tempChildVm.Dispose();
		}
	}
}
