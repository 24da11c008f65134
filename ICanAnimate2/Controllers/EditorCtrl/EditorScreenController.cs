/*
 * Wires the clip editor screen together. It builds the sidebar, tab and main editor
 * sub-controllers, then hooks up the timeline and zoom, playback and the playhead, undo/redo and
 * the capture button. The clip's ThumbPosition is the one playhead value: the timeline control,
 * the skip buttons and the stop-motion seeks all read or write it. Key presses, active-track
 * changes and track removals keep the sidebar tab and the timeline selection in step.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using ICanAnimate2.Controllers.EditorCtrl.Timeline;
using ICanAnimate2.Model;
using ICanAnimate2.Playback;
using ICanAnimate2.ReactiveModel;
using System.Reactive.Linq;
using System.Windows.Threading;
using ICanAnimate2.View;
using ICanAnimate2.View2.Tracks;
using ICanAnimate2.WpfHelpers;
using TimelineLib;
using System.Windows.Input;
using System.Reactive.Concurrency;


namespace ICanAnimate2.Controllers.EditorCtrl
{
    // wires up the controls under ClipView.
    public class EditorScreenController
    {
        /// <summary>
        /// Every subscription and event hook made here ends when this token is cancelled.
        /// </summary>
        private readonly CancellationToken lifetime;
        private readonly ClipView view;
        private readonly int projectId;
        private readonly Project project;
        private readonly Clip clip;
        private readonly ApplicationModel appModel;
        private readonly AppCommands commands;
        private readonly AppQueries queries;

        /// <summary>
        /// The Init methods below read the fields, so the fields must be assigned before those
        /// methods are called.
        /// </summary>
        public EditorScreenController(CancellationToken lifetime, ClipView clipView, int projectId,
            Project project, Clip clip, ApplicationModel appModel, AppCommands commands, AppQueries queries,
            ViewState viewState)
        {
            this.lifetime = lifetime;
            this.view = clipView;
            this.projectId = projectId;
            this.project = project;
            this.clip = clip;
            this.appModel = appModel;
            this.commands = commands;
            this.queries = queries;

            //tab control
            new SidebarTabController(lifetime, view, project, clip, appModel, commands, queries);

            //main sidebar
            new SidebarController(lifetime, view, project, clip, appModel, commands, queries, viewState);

            //main editor controls
            new MainEditorController(lifetime, view, project, clip, appModel, commands, queries, viewState);

            InitTimeline();
            InitPlayback();
            InitUndoRedo(project);
            InitCapture();

            //Delete or Backspace removes the timeline selection
            WpfEventObserver.KeyDown(lifetime, view, args =>
                {
                    if (args.Key == Key.Delete || args.Key == Key.Back)
                    {
                        args.Handled = true;
                        // The last argument is true only for Backspace, so the command can tell
                        // the two keys apart. Handled stops the routed key event from going on to
                        // other handlers.
                        commands.DeleteTimelineSelection(project, clip, args.Key == Key.Back);
                    }
                });


            //update sidebar if solo track or title track gets selected
            viewState.GetActiveTrack().Where(x => x != null).Subscribe(x =>
            {
                // Null active tracks are filtered out above, so clearing the selection leaves the
                // sidebar tab as it is.
                appModel.ScreenState.TabController.ChangeActiveTrack(x);
            }, lifetime);

            // A newly added titles track opens its sidebar tab at once, without waiting for it to
            // be selected.
            clip.Tracks.FutureChanges()
                .OfType<ItemAdded<Track>>()
                .Where(x => x.Item is MyTitlesTrack)
                .Subscribe(x => { appModel.ScreenState.TabController.ChangeActiveTrack(x.Item); }, lifetime);


            //if the track in the sidebar ever gets deleted, then quit showing its tab
            clip.Tracks.FutureChanges().Subscribe(change =>
            {
                // Only removing the exact track shown in the sidebar clears it. Other removals and
                // all additions are ignored.
                if (change is ItemRemoved<Track> && ((ItemRemoved<Track>)change).Item == appModel.ScreenState.TabController.TabState.Current.ActiveTrack)
                {
                    appModel.ScreenState.TabController.ChangeActiveTrack(null);
                }
            }, lifetime);

        }


        private void InitCapture()
        {
            view.captureButton.WhenClicked(lifetime, () =>
            {
                // A click captures one frame only when the Capture tab is already open. From any
                // other tab, the first click just switches tabs.
                if (appModel.ScreenState.TabController.TabState.Current.SelectedTab == EditorTab.Capture)
                {
                    commands.CaptureFrames(project, clip, 1);
                }
                else //switch back to stop motion
                {
                    appModel.ScreenState.TabController.ChangeTab(EditorTab.Capture);
                }
            });
        }
        private void InitTimeline()
        {
            var timelineZoom = new Value<double>(1.0);
            // lastZoom lives in the closure, so each user change is compared with the previous
            // slider value.
            double lastZoom = timelineZoom.Current;
            view.ZoomSliderValue.Set(lastZoom);
            view.ZoomSliderValue.OnUserChange(() =>
            {
                //when the user changes it, reset the scroll position so that the user doesn't loose his/her place
                double oldOffset = view.timelineControl.HorizontalOffset;

                var oldZoom = lastZoom;
                var newZoom = view.zoomSlider.Value;
                timelineZoom.Current = view.zoomSlider.Value;
                if (oldZoom != 0)
                {
                    // This keeps the same timeline point at the left edge: an offset of 300 at
                    // zoom 1.0 becomes 600 at zoom 2.0. The zero check avoids dividing by a zero
                    // old zoom.
                    var offset = (oldOffset * newZoom) / oldZoom;
                    view.TimelineHorizontalScroll.Set(offset);
                }
                lastZoom = newZoom;
            });


            // ClipSizes is created before the tracks are built because the track controller is
            // given it to size its items.
            var clipsizes = new ClipSizes(lifetime, project, clip, timelineZoom);
            clipsizes.PixelsPerSecond.Subscribe(value => { view.TimelinePixelsPerSecond.Set(value); }, lifetime);
            clipsizes.EffectiveFps.Subscribe(value => { view.TimelineFramesPerSecond.Set(value); }, lifetime);

            TimelineTracksController.Build(lifetime, projectId, project, clip, view, appModel, clipsizes, commands);



            //update capture timeline
            appModel.ScreenState.TabController.TabState.Select(x=>x.SelectedTab).DistinctUntilChanged().Where(x=>x == EditorTab.Capture).Subscribe(x =>
            {
                SeekToEndOfStopMotion(clip);
            }, lifetime);

            appModel.ScreenState.ViewModelMessaging.FrameCaptured.Subscribe(_ =>
            {
                SeekToEndOfStopMotionForwards(clip);               
            }, lifetime);
        }

        private static void SeekToEndOfStopMotionForwards(Clip clip)
        {
            // Jumps straight to the end, with no reset to zero first as there is when entering the
            // tab.
            clip.ThumbPosition.Current = clip.GetDurationOfStopMotion();
        }
        
        private static void SeekToEndOfStopMotion(Clip clip)
        {
            TimeSpan endOfSMTrack = clip.GetDurationOfStopMotion();
            // Resetting to zero first makes the end assignment a real change even if the thumb is
            // already there. Invoke at Loaded priority lets queued higher-priority dispatcher
            // work, such as layout, run before the end position is applied.
            clip.ThumbPosition.Current = TimeSpan.Zero;
            Dispatcher.CurrentDispatcher.Invoke(new Action(()=>clip.ThumbPosition.Current = endOfSMTrack), DispatcherPriority.Loaded, null);
        }

        private void InitPlayback()
        {                      
            PlaybackController.Build(lifetime, view, project, clip, appModel);
            var playback = new PlaybackViewController(lifetime, view);
           

            // Playback bitmaps are sized only through UpdateAspectRatio, and BeginRender throws
            // until that has run once.
            project.AspectRatio.Listen(lifetime, () =>
            {
                //recreate our bitmaps of the resolution we're using for playback.
                playback.UpdateAspectRatio(project.AspectRatio.Current.AsSize());
            });

            // synchronize the clip's thumb position with the timeline and playback. we don't do this within TimelineTracks because
            // we need to have a single location determining the initial position
            clip.ThumbPosition.LatestValue(lifetime, position => 
            {
                view.timelineControl.ThumbPosition = position;
            });            
            
            // Together with the handler above, this keeps the control and clip.ThumbPosition in
            // sync both ways.
            BindingListener.WhenChanged<TimeSpan>(lifetime, view.timelineControl, TimelineControl.ThumbPositionProperty,
                value => {clip.ThumbPosition.Current = value;});

            view.skipToStart.WhenClicked(lifetime, () =>
                 {
                     // Going through zero forces a change notification even when the thumb already
                     // sits near the start. It then lands at 0.05 of a frame rather than exactly
                     // zero.
                     clip.ThumbPosition.Current = TimeSpan.Zero;
                     clip.ThumbPosition.Current = clip.DurationOfFrames(0.05);
                 });

            view.skipToEnd.WhenClicked(lifetime, () =>
                 {
                     // The target is half a frame before the clip's end, but never earlier than
                     // 0.05 of a frame; for a clip shorter than that, the clamp applies.
                     TimeSpan endPosition = clip.Duration() - clip.DurationOfFrames(0.5);

                     if (endPosition < clip.DurationOfFrames(0.05))
                     {
                         endPosition = clip.DurationOfFrames(0.05);
                     }

                     // Stepping 1 ms before the target makes the final assignment a change even if
                     // the thumb is already at endPosition.
                     clip.ThumbPosition.Current = endPosition - TimeSpan.FromMilliseconds(1);
                     clip.ThumbPosition.Current = endPosition;
                 });
  
        }

        private void InitUndoRedo(Project project)
        {
            WpfEventObserver.ButtonClick(lifetime, view.undoButton, () => { project.CommandBuffer.Undo(); });
            WpfEventObserver.ButtonClick(lifetime, view.redoButton, () => { project.CommandBuffer.Redo(); });
            // BufferChanged keeps the buttons current later on, and the direct call below sets
            // their state now.
            project.CommandBuffer.BufferChanged.Subscribe(_ => UpdateUndoRedo(view, project.CommandBuffer), lifetime);
            UpdateUndoRedo(view, project.CommandBuffer);
        }

        private static void UpdateUndoRedo(ClipView view, CommandBuffer buffer)
        {
            view.CanUndo.Set(buffer.CanUndo);
            view.CanRedo.Set(buffer.CanRedo);
        }
    }
}
