/*
 * Shows the editor screen's main area and its overlay editor according to the selected tab and the
 * timeline selection. On each tab state it throws away the previous main content and editor, then
 * builds new ones: a live camera feed on the Capture tab or a stored image otherwise, and a frame
 * editor only on the Context tab. A second listener on the clip's thumb position shows or hides
 * the editor, depending on whether the selection covers the frame under the thumb. Both listeners
 * share the disposable view models through captured locals, so the lifetime callback can dispose
 * whichever are current when the controller ends.
 */
using System;
using System.Linq;
using System.Threading;
using ICanAnimate2.Model;
using ICanAnimate2.ReactiveModel;
using ICanAnimate2.ReactiveModelView;
using ICanAnimate2.View;
using ICanAnimate2.ViewModel.MainView;
using ICanAnimate2.ViewModel.EditorOverlays;
using System.Windows;
using System.Windows.Controls;
using ICanAnimate2.ViewModel.EditorOverlayDrawing;
using Frame = ICanAnimate2.Model.Frame;

namespace ICanAnimate2.Controllers.EditorCtrl
{
    public class MainEditorController
    {
        private readonly CancellationToken lifetime;
        private readonly ClipView view;
        private readonly Project project;
        private readonly Clip clip;
        private readonly ApplicationModel appModel;
        private readonly AppCommands commands;
        private readonly AppQueries queries;

        public MainEditorController(CancellationToken lifetime, ClipView view, Project project, Clip clip, ApplicationModel appModel,
                                    AppCommands commands, AppQueries queries, ViewState viewState)
        {
            this.lifetime = lifetime;
            this.view = view;
            this.project = project;
            this.clip = clip;
            this.appModel = appModel;
            this.commands = commands;
            this.queries = queries;

            FRPViewModel lastContent = null;
            FRPViewModel lastEditor = null;
            // The old content is disposed before the new one is built, so at most one content and
            // one editor view model are alive at a time.
            appModel.ScreenState.TabController.TabState.LatestValue(lifetime, state =>
            {
                if (lastContent != null)
                {
                    lastContent.Dispose();
                    lastContent = null;
                }
                lastContent = MainContentForPage(state.SelectedTab == EditorTab.Capture, clip, project, appModel, queries);
                view.mainContentContainer.Content = ViewMapping.ToView(lastContent);

                if (lastEditor != null)
                {
                    lastEditor.Dispose();
                    lastEditor = null;
                }
                if (state.SelectedTab == EditorTab.Context)
                {
                    lastEditor = EditorForPage(state.ActiveTrack, project, clip, appModel, commands, queries, viewState);
                    view.editorContainer.Content = ViewMapping.ToView(lastEditor);
                }
                else
                {
                    // Outside the Context tab no editor exists, so the container is emptied rather
                    // than left showing a disposed view model.
                    view.editorContainer.Content = null;
                }
            });
            // The last ones end with the controller.
            lifetime.Register(() =>
            {
                if (lastContent != null) lastContent.Dispose();
                if (lastEditor != null) lastEditor.Dispose();
            });
            
            clip.ThumbPosition.LatestValue(lifetime, value =>
                {
                    bool selectionContainsTimelineThumb = DrawingSelectionContainsTimelineThumb(value, clip, viewState);
                    
                    // When we don't contain the thumbnail, we should still be "Arranged" otherwise the thumb
                    // position drifts. So we use "Hidden" instead of "Collapsed"
                    view.editorContainer.Visibility = selectionContainsTimelineThumb ? Visibility.Visible : Visibility.Hidden;
                });
        }

        /// <summary>
        /// Any selected item on a non-drawing track counts as a match. Drawing frames match only
        /// when their Index equals the frame at the thumb; with the thumb on frame 3 and drawing
        /// frames 1 and 3 selected, the second item returns true. An empty selection returns false,
        /// which hides the editor.
        /// </summary>
        static bool DrawingSelectionContainsTimelineThumb(TimeSpan thumbPosition, Clip clip, ViewState viewState)
        {
            foreach (var selected in viewState.SelectedTimelineItems)
            {
                if (!(selected.Track is DrawingTrack)) return true;

                // Items on a drawing track are cast straight to DrawingFrame, so every selected
                // object there must be one.
                var frame = (DrawingFrame)selected.Object;
                int index = clip.GetFrameIndex(thumbPosition);

                if (frame.Index == index) return true;
            }

            return false;
        }

        static FRPViewModel MainContentForPage(bool isCapture, Clip clip, Project project, ApplicationModel appModel, AppQueries queries)
        {
            if (!isCapture)
            {
                return DisplayStoredImage.Construct(queries, project, clip, appModel.ScreenState.ViewModelMessaging, appModel);
            }
            else
            {
                return LiveFeedMainView.Construct(clip, project, appModel, queries);
            }
        }

        /// <summary>
        /// Returns null when nothing usable is selected or the track type has no editor. For
        /// stop-motion tracks, the editor opens on the earliest selected frame by position in the
        /// track. For drawing tracks, it takes the smallest DrawingFrame.Index.
        /// </summary>
        static FRPViewModel EditorForPage(Track activeTrack, Project project, Clip clip, ApplicationModel appModel, AppCommands commands, AppQueries queries, ViewState viewState)
        {
            if (!viewState.SelectedTimelineItems.Any())
            {
                return null;
            }
            if (activeTrack is StopMotionTrack)
            {
                StopMotionTrack track = (StopMotionTrack)activeTrack;
                if (!viewState.SelectedTimelineItems.Any(x => x.Object is Frame))
                {
                    return null;
                }

                // IndexOf gives -1 for a frame not in this track, so one such frame makes the
                // minimum -1 and the check below returns null. Selected frames at positions 4 and
                // 2 give 2.
                int min = viewState.SelectedTimelineItems
                    .Select(x => x.Object)
                    .OfType<Frame>()
                    .ToList()
                    .Select(x => track.Frames.IndexOf(x))
                    .Min();

                if (min < 0 || min >= track.Frames.Count)
                {
                    return null;
                }

                Frame frame = track.Frames[min];
                return StopMotionFrameEditor.Construct(commands, queries, appModel.ScreenState.DrawingState, frame, track, project);
            }
            else if (activeTrack is DrawingTrack)
            {
               if (!viewState.SelectedTimelineItems.Any(x => x.Object is DrawingFrame))
               {
                   return null;
               }

               // The drawing editor takes the frame index itself rather than a frame object;
               // DrawingFrames with Index 5 and 2 give 2.
               int min = viewState.SelectedTimelineItems
                    .Select(x => x.Object)
                    .OfType<DrawingFrame>()
                    .Select(x => x.Index)
                    .Min();

                DrawingTrack track = (DrawingTrack)activeTrack;

                return DrawingFrameEditor.Construct(commands, queries, appModel.ScreenState.DrawingState, track, min,
                                                   project, clip, appModel.ScreenState);
            }
            else
            {
                return null;
            }
        }
    }
}
