/*
 * Connects one stop-motion track to its frame-list view and keeps the two in step for as long as
 * the lifetime token runs. Track data, size settings and thumbnail invalidation messages flow into
 * the view, and the view's render callback draws thumbnails through the shared thumb renderer.
 * Selection runs both ways between the view's selected indices and the shared view state. The
 * local flag suspendSelectionEvents stops the view's own selection event from writing back while
 * the code sets the view's selection itself. Frames dropped onto the view, from this track or
 * another stop-motion track in the clip, are moved by DropFrames as one command block and then
 * selected.
 */
namespace ICanAnimate2.Controllers.EditorCtrl.Timeline
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using JetBrains.Annotations;
    using ICanAnimate2.Model;
    using ICanAnimate2.View2;
    using View;
    using Relational2;
    using ICanAnimate2.ReactiveModel;

    public static class StopMotionTrackController
    {
        public static void Build(CancellationToken lifetime, [NotNull] StopMotionTrack track, [NotNull] LazyFrameList view, [NotNull] Project project, Clip clip, ApplicationModel appModel, ClipSizes clipSizes, [NotNull] ViewState viewState)
        {
            view.HorizontalAlignment = HorizontalAlignment.Left;
            // The count is set once here and then again on every change to the frame collection,
            // so the view always shows as many slots as the track has frames.
            view.NumFrames = track.Frames.Count;

            CollectionObserver.Watch(track.Frames, lifetime, _ => { view.NumFrames = track.Frames.Count; });

            clipSizes.StopMotionHeight.Subscribe(x => view.Height = x, lifetime);

            clipSizes.PixelsPerFrame.Subscribe(x => view.FrameWidth = x, lifetime);

            appModel.ScreenState.ViewModelMessaging.ThumbInvalidated.Subscribe(x =>
                {
                    // The message is broadcast for all tracks, so only one whose first item is
                    // this same track object invalidates this track's thumbnails and repaints.
                    if (x.Item1 != track) return;
                    appModel.MediaRendering.ThumbRenderer.InvalidateTrack(x.Item1);
                    view.InvalidateVisual();
                }, lifetime);

            view.RenderFunc = (index, buffer) =>
                {
                    appModel.MediaRendering.ThumbRenderer.Render(project, clip, track, index, buffer);
                };

            // Captured by the closures below and passed by ref to DropFrames, so all of them read
            // and write the same flag.
            bool suspendSelectionEvents = false;

            FrameListDragHelper.InitDragHandler(view, track.Id);

            FrameListDragHelper.InitDropHandler(view, (sourceTrackId, sourceIndices, dropIndexAfterRemove) => 
                {
                    // The drag data carries only a track id, so the source track is looked up
                    // among this clip's stop-motion tracks; a drag from a track not found here
                    // does nothing.
                    var sourceTrack = clip.Tracks
                        .OfType<StopMotionTrack>()
                        .Where(x => x.Id == sourceTrackId)
                        .FirstOrDefault();

                    if (sourceTrack != null)
                    {
                        DropFrames(appModel, project, clip, view, ref suspendSelectionEvents, sourceTrack, sourceIndices, track, dropIndexAfterRemove, viewState);
                    }
                });

            EventObserver.Listen(lifetime, view, "SelectedIndicesChanged", (EventArgs args) =>
                {
                    if (suspendSelectionEvents) return;
                    // Each selected index maps to the frame now at that position, and the whole
                    // shared selection is replaced with those frames on this track.
                    var frames = view
                        .SelectedIndices
                        .Select(x => new SelectedTimelineObject(track, track.Frames[x]));
                    viewState.SelectedTimelineItems.ReplaceWith(frames);
                });

            SelectionHelpers.WatchChanges<Frame>(lifetime, viewState, track, (added, removed) =>
                {
                    suspendSelectionEvents = true;
                    var addedIndices = added.Select(x => track.Frames.IndexOf(x));
                    var removedIndices = removed.Select(x => track.Frames.IndexOf(x));
                    // Indices of deselected frames are dropped from the current selection and
                    // indices of newly selected frames are added; Union also removes any
                    // duplicates.
                    var withAdded = view.SelectedIndices.ToList().Except(removedIndices).Union(addedIndices);
                    view.SelectedIndices = withAdded.ToList();
                    suspendSelectionEvents = false;
                });
        }

        private static void DropFrames(ApplicationModel appModel, Project project, Clip clip, LazyFrameList view,
                                       ref bool suspendSelectionEvents, StopMotionTrack sourceTrack, IEnumerable<int> sourceIndices,
                                       StopMotionTrack targetTrack, int dropIndexAfterRemove, ViewState viewState)
        {
            // Sorting by source index keeps the frames in their original order when they are
            // reinserted.
            var sourceFrames = sourceIndices
                .OrderBy(x => x)
                .Select(x => sourceTrack.Frames[x])
                .ToList();

            // All deletions run before any insertion, so the drop index counts positions after the
            // frames have left their source.
            project.CommandBuffer.BeginBlock();
            sourceFrames.ForEach(frame => FrameCommands.DeleteFrame(project.CommandBuffer, appModel, sourceTrack, frame));

            // The index starts one below the drop index and is raised before each insert, so
            // frames land in a consecutive run; with a drop index of 3 and two frames, they go to
            // 3 and 4.
            int insertIndex = dropIndexAfterRemove;
            --insertIndex;
            foreach (Frame frame in sourceFrames)
            {
                ++insertIndex;
                FrameCommands.InsertExistingFrame(project.CommandBuffer, frame, targetTrack, insertIndex, appModel);
            }
            project.CommandBuffer.EndBlock();

            // The move can shift every frame position in both tracks, so every thumbnail index in
            // each track is invalidated.
            for (int i = 0; i < sourceTrack.Frames.Count; ++i)
            {
                appModel.MediaRendering.ThumbRenderer.Invalidate(clip, sourceTrack, i);                
            }

            for (int i = 0; i < targetTrack.Frames.Count; ++i)
            {
                appModel.MediaRendering.ThumbRenderer.Invalidate(clip, targetTrack, i);                
            }

            // The view selection is cleared without the event handler writing an empty selection
            // to the shared state.
            suspendSelectionEvents = true;

            view.SelectedIndices = Enumerable.Empty<int>();

            suspendSelectionEvents = false;

            // The moved frames are then selected in the shared state as items of the target track.
            var movedFrames = sourceFrames.Select(frame => new SelectedTimelineObject(targetTrack, frame)).ToList();

            viewState.SelectedTimelineItems.ReplaceWith(movedFrames);
        }
    }
}
