using System;
using System.Linq;
using System.Threading;
using System.Windows;
using ICanAnimate2.Controllers.EditorCtrl.Timeline;
using ICanAnimate2.Model;
using wpf = System.Windows.Controls;

namespace ICanAnimate2.View2.Tracks
{
	/// <summary>
	/// The row of one drawing track: a LazyFrameList of the track's frames in a grid. Selecting
	/// frames selects DrawingFrames of the track in the view state, and the view state's selection
	/// shows in the list. The caller sets NumFrames and redraws on thumb invalidation.
	/// </summary>
	public class DrawingTrackParts
	{
		public wpf.Grid ContainerGrid;

		public LazyFrameList FrameList;

		public DrawingTrackParts()
		{
			FrameList = new LazyFrameList { HorizontalAlignment = HorizontalAlignment.Left, Height = 50 };
			ContainerGrid = new wpf.Grid();
			ContainerGrid.Children.Add(FrameList);
		}

		public void Attach(CancellationToken lifetime, ApplicationModel appModel, Project project, Clip clip, DrawingTrack track, IObservable<double> pixelsPerFrame)
		{
			var viewState = appModel.ScreenState.ViewState;

			pixelsPerFrame.Subscribe(x => FrameList.FrameWidth = x, lifetime);

			// The thumb renderer keeps stop-motion thumbs only, so drawing frames are rendered
			// straight into the list's buffer.
			FrameList.RenderFunc = (index, buffer) =>
				{
					appModel.MediaRendering.RenderController.RenderTrackFrameOverCheckers(buffer, project, clip, track, index);
				};

			// Set while the list's selection is changed from the view state, so that change is not
			// written back.
			bool suspendSelectionEvents = false;

			EventObserver.Listen(lifetime, FrameList, "SelectedIndicesChanged", (EventArgs args) =>
				{
					if (suspendSelectionEvents) return;
					var frames = FrameList
						.SelectedIndices
						.Select(x => new SelectedTimelineObject(track, new DrawingFrame(track, x)));
					viewState.SelectedTimelineItems.ReplaceWith(frames);
				});

			SelectionHelpers.WatchChanges<DrawingFrame>(lifetime, viewState, track, (added, removed) =>
				{
					suspendSelectionEvents = true;
					var withAdded = FrameList.SelectedIndices.ToList()
						.Except(removed.Select(x => x.Index))
						.Union(added.Select(x => x.Index));
					FrameList.SelectedIndices = withAdded.ToList();
					suspendSelectionEvents = false;
				});
		}
	}
}
