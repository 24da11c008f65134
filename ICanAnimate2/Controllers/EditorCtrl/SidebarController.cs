/*
 * Swaps the left sidebar's page whenever the editor tab state changes, sliding it in from the side
 * of the new tab. Each page gets its own cancellation token. The token is cancelled before the
 * next page is built, which ends that page's controller and disposes a disposable view model.
 * Capture pages are a view with its own controller, while the other tabs return view models. The
 * Context tab chooses its page by the active track's type, and for drawing and stop-motion tracks
 * it also moves the clip's thumb to the first selected frame.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using ICanAnimate2.ReactiveModel;
using ICanAnimate2.Model;
using ICanAnimate2.View;
using ICanAnimate2.ViewModel.Pages;
using ICanAnimate2.View3.Pages;
using Relational2;
using Transitionals;

namespace ICanAnimate2.Controllers.EditorCtrl
{
    // A view controller used to manage the content of the sidebar, the thing on the left side
    // of the screen with timeline buttons and record button and that stuff.
    public class SidebarController
    {
        readonly ClipView view;
        readonly Project project;
        readonly Clip clip;
        readonly ApplicationModel appModel;
        readonly AppCommands commands;
        readonly AppQueries queries;
        readonly ViewState viewState;
        readonly CancellationToken lifetime;

        public SidebarController(CancellationToken lifetime, ClipView view, Project project, Clip clip, ApplicationModel appModel,
                                 AppCommands commands, AppQueries queries, ViewState viewState)
        {
            this.lifetime = lifetime;
            this.view = view;
            this.project = project;
            this.clip = clip;
            this.appModel = appModel;
            this.commands = commands;
            this.queries = queries;
            this.viewState = viewState;

            // Holds the previous tab so the next transition can tell which way to slide.
            EditorTab lastTabSelection = appModel.ScreenState.TabController.TabState.Current.SelectedTab;
            var pageLifetime = new CancellationTokenSource();
            // The last page ends with the sidebar.
            lifetime.Register(() => pageLifetime.Cancel());
            appModel.ScreenState.TabController.TabState.LatestValue(lifetime, state =>
              {
                  // Cancelling first ends the outgoing page's controller and disposable view model
                  // before the new page is constructed.
                  pageLifetime.Cancel();
                  pageLifetime = new CancellationTokenSource();

                  view.sidebarContainer.Transition = GetTransition(lastTabSelection, state.SelectedTab);
                  lastTabSelection = state.SelectedTab;

                  object sidebarContentViewModel = ViewModelForTab(pageLifetime.Token, state);
                  // A page view model ends with its page, so an earlier page stops acting on
                  // colour picks and other messages.
                  if (sidebarContentViewModel is IDisposable)
                  {
                      pageLifetime.Token.Register(((IDisposable)sidebarContentViewModel).Dispose);
                  }
                  view.sidebarContainer.Content = sidebarContentViewModel;
              });
        }

        /// <summary>
        /// Direction comes from the enum order. When the new tab comes after the old one, the start
        /// point is (1, 0); when it comes before, the start point is (-1, 0). Re-selecting the same
        /// tab gives no transition, so the content changes without animation.
        /// </summary>
        static Transition GetTransition(EditorTab from, EditorTab to)
        {
            if (from == to) return null;
            Point dir = to > from ? new Point(1, 0) : new Point(-1, 0);
            return new SlideTransition
            {
                Duration = new Duration(TimeSpan.FromSeconds(0.25)),
                StartPoint = dir,
            };
        }

        /// <summary>
        /// The token passed here is the page token, not the sidebar's, so the capture controller
        /// stops with its page. The Context tab may yield null, leaving the sidebar empty.
        /// </summary>
        object ViewModelForTab(CancellationToken lifetime, TabState tabState)
        {
            switch (tabState.SelectedTab)
            {
                case EditorTab.Capture:
                    {
                        var capturePageView = new CapturePageView();
                        new Controllers.EditorCtrl.Sidebar.CapturePageController(lifetime, capturePageView, project, clip, appModel, commands, queries, viewState);
                        return capturePageView;
                    }

                case EditorTab.Timeline:
                    return new EditPage(project, clip, commands, queries, appModel);
                case EditorTab.Audio:
                    return new AudioPage(project, clip, commands, queries, appModel);
                case EditorTab.Context:
                    {
                        return ContextPageViewModel(tabState.ActiveTrack, project, clip, appModel, commands, queries, viewState);
                    }
                default:
                    throw new ApplicationException("Unknown tab selection: " + tabState.SelectedTab);
            }
        }

        /// <summary>
        /// For drawing and stop-motion tracks, this also sets the clip's thumb to the earliest
        /// selected frame, which the editor's thumb listener then reacts to. It returns null when
        /// the selection holds no frame of the expected type, or when the track type has no page.
        /// </summary>
        static object ContextPageViewModel(Track activeTrack, Project project, Clip clip, ApplicationModel appModel,
                                           AppCommands commands, AppQueries queries, ViewState viewState)
        {
            if (activeTrack is DrawingTrack)
            {
                if (!viewState.SelectedTimelineItems.Any(x => x.Object is DrawingFrame)) return null;

                int min = viewState.SelectedTimelineItems
                    .Select(x => x.Object)
                    .OfType<DrawingFrame>()
                    .Select(x => x.Index)
                    .Min();

                DrawingTrack track = (DrawingTrack)activeTrack;

                // With a smallest index of 3, the thumb is set to DurationOfFrames(3.05).
                clip.ThumbPosition.Current = clip.DurationOfFrames(min + 0.05); // Add 0.05 so that we round the right way.

                return new TimelineDrawingPage(min, track, project, clip, appModel.ScreenState.DrawingState, appModel.ScreenState.ViewModelMessaging, commands, queries, appModel.ScreenState.ViewState);
            }
            if (activeTrack is StopMotionTrack)
            {
                if (!viewState.SelectedTimelineItems.Any(x => x.Object is Frame)) return null;

                StopMotionTrack track = (StopMotionTrack)activeTrack;

                var selectedFrames = viewState.SelectedTimelineItems
                    .Select(x => x.Object)
                    .OfType<Frame>()
                    .ToList();

                // IndexOf gives -1 for a frame outside this track, and the result then feeds the
                // thumb position directly.
                int min = selectedFrames
                    .Select(x => track.Frames.IndexOf(x))
                    .Min();
                
                clip.ThumbPosition.Current = clip.DurationOfFrames(min + 0.05);
                return new TimelineCapturePage(selectedFrames, track, project, clip, appModel.ScreenState.DrawingState, appModel.ScreenState.ViewModelMessaging, commands, queries);
            }
            if (activeTrack is MyTitlesTrack)
            {
                var titlesTrack = (MyTitlesTrack)activeTrack;
                // Only items on this titles track count. The first RTuple in selection order
                // supplies its "id"; with none selected, the page gets a null id.
                var selectedPoints = viewState.SelectedTimelineItems
                    .Where(x => x.Track == titlesTrack)
                    .Select(x => x.Object)
                    .OfType<RTuple>();
                return new TimelineTitlesPage(project, clip, titlesTrack, selectedPoints.Any() ? (int?)selectedPoints.First().Get("id") : null, commands, queries, viewState);
            }

            return null;
        }
    }
}
