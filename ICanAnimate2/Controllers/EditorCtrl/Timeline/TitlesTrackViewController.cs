/*
 * Keeps a titles timeline track's WPF view in step with its reactive model until the lifetime
 * token is cancelled. Build handles click-to-focus, a minimum width taken from track duration and
 * zoom, and drag/drop. It also keeps one ListBoxItem per clip in the track's clip relation, tagged
 * with the clip id. Selection flows both ways: list changes update the view state, and view-state
 * changes move the list selection, with a local flag stopping the echo. Pixel sizes are always
 * pixels-per-second times seconds.
 */
using System.Reactive.Disposables;
using System;
using System.Collections.Generic;
using System.Linq;
using Relational2;
using System.Threading;
using System.Reactive.Linq;
using System.Windows;
using ICanAnimate2.Model;
using ICanAnimate2.ReactiveModel;
using ICanAnimate2.View3.TimelineTracks;
using ICanAnimate2.WpfHelpers;
using XamlTranslate;
using Value = ICanAnimate2.ReactiveModel.Value<double>;
using System.Windows.Controls;

namespace ICanAnimate2.Controllers.EditorCtrl.Timeline
{
    public static class TitlesTrackViewController
    {
        public static void Build(CancellationToken lifetime, MyTitlesTrack track, 
                                 TitlesTrackView view, int projectId, 
			                     Project project, Clip clip,
			                     ApplicationModel appModel,
			                     IObservable<double> pixelsPerSecond, ViewState viewState)
        {
	        WpfEventObserver.MouseLeftButtonDown(lifetime, view, () =>
		    {
				appModel.ScreenState.ChangeToTrack(track, project);
            });

	        // MinWidth follows zoom times track duration, so at 10 pixels per second a 3 second
	        // track needs 30 pixels.
	        BuildWidth(lifetime, track, project, pixelsPerSecond).LatestValue(lifetime, value => view.MinWidth = value);


            // Zoom is held as a value that reads 10 until the observable emits, and this one
            // instance is shared by the drag controller and every item.
            var pps = ValueBuilder.FromObservable(lifetime, pixelsPerSecond, 10d);
            var dragController = new TitlesTrackDragController(track, project, pps, viewState);

            GongSolutions.Wpf.DragDrop.DragDrop.SetDragHandler(view.list, dragController);
            GongSolutions.Wpf.DragDrop.DragDrop.SetDropHandler(view.list, dragController);


            RelationObserver.RelationSubscribe(lifetime, track.Clips, change =>
            {
	            foreach (var item in change.ItemsAdded)
	            {
                    var itemView = new TitlesItemView();
		            var container = new ListBoxItem();
		            container.Margin = new System.Windows.Thickness(0);
		            container.Padding = new System.Windows.Thickness(0);
                    container.Content = itemView;
	                WpfHelpers.BindingListener.TrackValue<bool>(lifetime, container, ListBoxItem.IsSelectedProperty,
	                                                       value => itemView.rectangle.Stroke =
	                                                           value
		                                                           ? new System.Windows.Media.SolidColorBrush(
			                                                           System.Windows.Media.Color.FromRgb(255, 212, 86))
		                                                           : System.Windows.Media.Brushes.Black);
		            // The container's Tag holds the clip id as an int; removal and both selection
		            // paths find containers by casting Tag back to int.
		            var itemId = (int) item.Get("id");
                    container.Tag = itemId;

                    var titlesType = (TitlesClipType) item.Get("type");
		            // Both values are filtered to this clip's row and read zero until it appears,
		            // so a new item starts at left 0 with width 0.
		            var startTime = ValueBuilder.FromSingleRelation(lifetime,
		                                                             track.Clips.Where(x => x.id == itemId),
		                                                             "startTime", TimeSpan.Zero);
		            var durationInClip = ValueBuilder.FromSingleRelation(lifetime,
		                                                                 track.Durations(project).Where(x => x.id == itemId),
		                                                                 "duration", TimeSpan.Zero);

	                BuildItemController(lifetime, container, itemView, titlesType, itemId, pps, startTime, durationInClip);
					
                    view.list.Items.Add(container);
	            }


				foreach (var item in change.ItemsRemoved)
				{
	                var itemId = (int) item.Get("id");
	                // A removed clip with no matching container is ignored.
	                var container = view.list.Items.OfType<FrameworkElement>().FirstOrDefault(x => (int)x.Tag == itemId);
					if (container != null)
						view.list.Items.Remove(container);
				}
            });

	       
	        // Set while the view-state watcher changes the list selection, so the SelectionChanged
	        // handler does not push that change back into the view state.
	        var suspendSelectionEvents = false;
		    WpfEventObserver.SelectionChanged(lifetime, view.list, () =>
		    {
			    if (!suspendSelectionEvents)
			    {
				    // An empty list selection clears the whole selected-items set, not only this
				    // track's entries.
				    if (view.list.SelectedIndex < 0)
				    {
					    viewState.SelectedTimelineItems.Clear();
					    return;
				    }
				    var container = (ListBoxItem) view.list.SelectedItem;

				    var selected = new SelectedTimelineObject(track, RTuple.MakeSingle("id", (int) container.Tag));

				    // The delta is built from the one newly selected clip and the current
				    // selection set, and applied with this track as context.
				    viewState.ApplySelectionChange(new SetDelta(Enumerable.Repeat(selected, 1), viewState.SelectedTimelineItems),
				                                   track);
			    }
		    });

			SelectionHelpers.WatchChanges<RTuple>(lifetime, appModel.ScreenState.ViewState, track, (added, removed) =>
			{
				suspendSelectionEvents = true;
                var addedIds = added.Select(x => (int)x.Get("id"));
                var removedIds = removed.Select(x => (int)x.Get("id"));

				// -1 means nothing is selected; otherwise the selected container's Tag gives its
				// clip id.
				var currentSelectedId = view.list.SelectedIndex == -1 ? -1 : (int)((FrameworkElement)view.list.SelectedItem).Tag;

				if (removedIds.Contains(currentSelectedId))
				{
					view.list.SelectedIndex = -1;
				}

				// Added ids without a container are dropped, and only the first remaining
				// container is selected.
				var addedContainers = addedIds.Select(x => view.list.Items.OfType<FrameworkElement>().Where(y => (int)y.Tag == x).FirstOrDefault()).Where(x => x != null).ToList();

				if (addedContainers.Any())
				{
					view.list.SelectedItem = addedContainers.First();
				}

				suspendSelectionEvents = false;
			});



        }


        private static Value BuildWidth(CancellationToken lifetime, MyTitlesTrack track, Project project, IObservable<double> pixelsPerSecond)
        {
            // Starts at 10 pixels, which is the 10 pixels per second default times the 1 second
            // default duration. Refresh recomputes the width from whichever input changed last, so
            // 25 pixels per second over 4 seconds gives 100.
            var result = new Value(10);
		    double lastPps = 10;
		    TimeSpan lastDuration = TimeSpan.FromSeconds(1);
            Action refresh = () =>
		    {
		        result.Current = lastPps * lastDuration.TotalSeconds;
		    };

			RelationObserver.RelationSubscribe(lifetime, track.TrackDuration(project), change =>
			{
				foreach (var item in change.ItemsAdded)
				{
					// Only added duration rows are read; removals leave the last duration in
					// place. A replaced row therefore takes the new value.
					lastDuration = (TimeSpan)item.Get("duration");
				    refresh();				                         
				}
            });

	       // Passing the lifetime token ends this subscription when the token is cancelled.
	       pixelsPerSecond.Subscribe(value =>
	       {
		       lastPps = value;
	           refresh();
           }, lifetime);


			return result;
        }


	    private static void BuildItemController(CancellationToken lifetime, ListBoxItem container, 
			                                    TitlesItemView itemView, TitlesClipType titlesType, int titlesClipId, 
			                                    Value pixelsPerSecond, Value<TimeSpan> startTime, Value<TimeSpan> duration)
	    {
		    itemView.text.Text = TextForTitlesType(titlesType);

		    // Left offset is zoom times start, so 20 pixels per second and a 1.5 second start
		    // place the item 30 pixels from the left through Canvas.Left. Width uses the same rule
		    // with the clip's duration.
		    var left = ValueBuilder.Merge(lifetime, pixelsPerSecond, startTime, (pps, time) => pps*time.TotalSeconds);
		    var width = ValueBuilder.Merge(lifetime, pixelsPerSecond, duration, (pps, dur) => pps*dur.TotalSeconds);

		    left.LatestValue(lifetime, value => Canvas.SetLeft(container, value));
		    width.LatestValue(lifetime, value => itemView.Width = value);			
	    }

		/// <summary>
		/// Maps each titles type to a translated label key.
		/// </summary>
		private static string TextForTitlesType(TitlesClipType type)
		{
			switch (type)
			{
				case TitlesClipType.ScrollUp:
					return TranslationManager.TranslateString("TitlesAddScrolling");
				case TitlesClipType.Centered:
					return TranslationManager.TranslateString("TitlesAddCentered");
				case TitlesClipType.Subtitles:
					return TranslationManager.TranslateString("TitlesAddSubtitles");
			}
			// Any type not matched above gets an empty label.
			return "";
		}
	}
}
