/*
 * Wires one timeline video track view to its reactive model and keeps the two in step. A click
 * selects the track. The track's minimum width, and each clip's left edge and width, follow
 * pixels-per-second multiplied by times. Clips added to or removed from the track's Clips relation
 * create or remove ListBoxItem containers in the view's list. Selection is copied both ways
 * between that list and the shared view state, with a local flag that stops updates pushed in from
 * view state from being fed back as new selections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GongSolutions.Wpf.DragDrop;
using ICanAnimate2.Imaging;
using ICanAnimate2.Model;
using ICanAnimate2.ReactiveModel;
using ICanAnimate2.View3.TimelineTracks;
using ICanAnimate2.WpfHelpers;
using Relational2;

namespace ICanAnimate2.Controllers.EditorCtrl.Timeline {

    public static class VideoTrackController {
        public static void Build(CancellationToken lifetime, VideoTrack track, VideoTrackView view, int projectId, Project project, Clip clip, ApplicationModel appModel, IObservable<double> pixelsPerSecond) {
            // select a video track on click
            
            WpfEventObserver.MouseLeftButtonDown(lifetime, view /* always listening, not just on non-drag */, () => appModel.ScreenState.ChangeToTrack(track, project));


            // Until the observable emits, layout uses 10 pixels per second.
            var pps = ValueBuilder.FromObservable(lifetime, pixelsPerSecond, 10);
            var duration = ValueBuilder.FromSingleRelation(lifetime, VideoFunc.TrackDuration(track), "duration", TimeSpan.Zero);
            // The track's minimum width is recomputed whenever either input changes; at 10 pixels
            // per second a 30-second track gets a MinWidth of 300.
            ValueBuilder.Merge(lifetime, pps, duration, (double ppsVal, TimeSpan dur) => ppsVal * dur.TotalSeconds).LatestValue(lifetime, value => view.MinWidth = value);

            // The same controller object handles both dragging and dropping on the list, and it
            // shares the pixels-per-second value used for layout.
            var dragController = new VideoTrackDragController(track, appModel.ScreenState.ViewState, pps);
            GongSolutions.Wpf.DragDrop.DragDrop.SetDragHandler(view.list, dragController);
            GongSolutions.Wpf.DragDrop.DragDrop.SetDropHandler(view.list, dragController);
            var viewState = appModel.ScreenState.ViewState;


            // Within each change, added clips are handled before removed ones.
            RelationObserver.RelationSubscribe(lifetime, track.Clips, change => {
                                                        foreach (var item in change.ItemsAdded) {
                                                            var itemView = new VideoItemView();

                                                            var container = new ListBoxItem
                                                            {
                                                                Margin = new Thickness(0.0),
                                                                Padding = new Thickness(0.0),
                                                                Content = itemView
                                                            };
                                                            // A selected container draws its rectangle with a
                                                            // yellow stroke and an unselected one with black.
                                                            BindingListener.TrackValue<bool>(lifetime, container, ListBoxItem.IsSelectedProperty, value => itemView.rectangle.Stroke = value ? new SolidColorBrush(Color.FromRgb(255, 212, 86)) : Brushes.Black);

                                                            int itemId = (int) item.Get("id");
                                                            // The Tag holds the clip id. Later removal and
                                                            // selection lookups cast every list item's Tag back
                                                            // to int, so each container added here must carry
                                                            // one.
                                                            container.Tag = itemId;

                                                            // The relation is queried again by id to reach the
                                                            // clip's resource; First throws if no tuple matches.
                                                            string path = (track.Clips.Where(x => x.id == itemId).Tuples.First().Get("resource") as ProjectResource).AbsolutePath;

                                                            // The frame at time 0 becomes the poster image and
                                                            // is disposed once it has been converted.
                                                            var frame = appModel.MediaRendering.VideoCache.GetFrame(path, 0.0);
                                                            itemView.posterFrame.Source = BitmapInterop.ToBitmapSource(frame);
                                                            frame.Dispose();
                                                            frame = null;

                                                            // These values, and the bindings built from them,
                                                            // are tied to the track's lifetime token rather than
                                                            // to this item.
                                                            var startTime = ValueBuilder.FromSingleRelation(lifetime, track.Clips.Where(x => x.id == itemId), "startTime", TimeSpan.Zero);
                                                            var length = ValueBuilder.FromSingleRelation(lifetime, track.Clips.Where(x => x.id == itemId), "length", TimeSpan.Zero);
                                                            var name = ValueBuilder.FromSingleRelation(lifetime, VideoFunc.ClipNames(track.Clips.Where(x => x.id == itemId)), "name", "");

                                                            // Wires the clip's name text, Canvas left edge and
                                                            // width to the values created above.
                                                            BuildItemController(lifetime, container, itemView, itemId, pps, startTime, length, name);

                                                            view.list.Items.Add(container);
                                                        }
                                                        foreach (var item in change.ItemsRemoved) {
                                                            int itemId = (int) item.Get("id");
                                                            // A removed id with no matching container is
                                                            // ignored.
                                                            var element = view.list.Items.OfType<FrameworkElement>().FirstOrDefault(x => (int) x.Tag == itemId);
                                                            if (element != null)
                                                                view.list.Items.Remove(element);
                                                        }
                                                    }
            );

            // The flag is set by the view-state watcher below, so list changes it makes are not
            // turned back into selection changes.
            bool suspendSelectionEvents = false;
            WpfEventObserver.SelectionChanged(lifetime, view.list, () => {
                                                                       if (suspendSelectionEvents == false) {
                                                                           // An index of -1 means nothing is selected, so the
                                                                           // whole timeline selection is cleared.
                                                                           if (view.list.SelectedIndex < 0) {
                                                                               viewState.SelectedTimelineItems.Clear();
                                                                               return;
                                                                           }
                                                                           var container = (ListBoxItem) view.list.SelectedItem;
                                                                           var theSelectedItem = new SelectedTimelineObject(track, RTuple.MakeSingle("id", (int) container.Tag));
                                                                           // The selection is replaced by a delta from the
                                                                           // current set to a set holding only this clip.
                                                                           viewState.ApplySelectionChange(new SetDelta(new[] {theSelectedItem}, viewState.SelectedTimelineItems), track);
                                                                       }
                                                                   }
            );


            // Runs in the opposite direction, pushing view-state selection changes for this track
            // into the list.
            SelectionHelpers.WatchChanges<RTuple>(lifetime, viewState, track, (added, removed) => {
                                                                              suspendSelectionEvents = true;

                                                                              var addedIds = added.Select(x => (int) x.Get("id"));
                                                                              var removedIds = removed.Select(x => (int) x.Get("id"));

                                                                              // Uses -1 as the marker for no selected container.
                                                                              int selectedId = view.list.SelectedIndex == -1 ? -1 : (int) ((FrameworkElement) view.list.SelectedItem).Tag;

                                                                              // The list is deselected only when the clip it
                                                                              // currently shows as selected is among those
                                                                              // removed.
                                                                              if (removedIds.Contains(selectedId))
                                                                                  view.list.SelectedIndex = -1;

                                                                              // Each added id is mapped to its container, and ids
                                                                              // without a container are dropped; only the first
                                                                              // match becomes the list's selected item.
                                                                              var toSelect = addedIds.Select(x => view.list.Items.OfType<FrameworkElement>().Where(y => (int) y.Tag == x).FirstOrDefault()).Where(x => x != null).ToList();
                                                                              if (toSelect.Any())
                                                                                  view.list.SelectedItem = toSelect.First();

                                                                              suspendSelectionEvents = false;
                                                                          }
            );
        }

        private static void BuildItemController(CancellationToken lifetime, ListBoxItem container, VideoItemView itemView, int videoClipId, Value<double> pixelsPerSecond, Value<TimeSpan> startTime, Value<TimeSpan> duration, Value<string> name) {
            name.LatestValue(lifetime, value => itemView.name.Text = value);
            // Positions follow the current scale; at 10 pixels per second, a clip starting at 2.5
            // s sits at 25 px and a 4-second clip is 40 px wide.
            var left = ValueBuilder.Merge(lifetime, pixelsPerSecond, startTime, (double pps, TimeSpan time) => pps * time.TotalSeconds);
            var width = ValueBuilder.Merge(lifetime, pixelsPerSecond, duration, (double pps, TimeSpan dur) => pps * dur.TotalSeconds);

            // The attached Canvas.Left is set on the container, so it only takes effect when the
            // list's items panel is a Canvas.
            left.LatestValue(lifetime, value => Canvas.SetLeft(container, value));
            width.LatestValue(lifetime, value => itemView.Width = value);
        }
    }
}
