/*
 * Builds and removes timeline track rows as tracks are added to or removed from a clip. For each
 * added track, a view and its controller are chosen by the track's runtime type, wrapped in a Grid
 * with a separator line, and inserted with a matching thumb at the track's index. Each row and
 * thumb carries the track id in its Tag, and removal finds the elements to take out by that id.
 * All views, controllers and subscriptions are tied to the same lifetime token. Every track type
 * except stop motion gets a context menu that deletes the track through the project's command
 * buffer.
 */
namespace ICanAnimate2.Controllers.EditorCtrl.Timeline
{
    using System;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using JetBrains.Annotations;
    using ICanAnimate2.Model;
    using ICanAnimate2.View3.TimelineTracks;
    using ICanAnimate2.View2;
    using ICanAnimate2.View2.Tracks;
    using View;
    using ICanAnimate2.View3;

    public static class TimelineTracksController
    {
        public static void Build(CancellationToken lifetime, int projectId, Project project, Clip clip, [NotNull] ClipView clipView, ApplicationModel appModel, ClipSizes clipSizes, AppCommands commands )
        {
            clip.Tracks.Changes().Subscribe(change =>
                {
                    if (change is ReactiveModel.ItemAdded<Track>)
                    {
                        var addChange = (ReactiveModel.ItemAdded<Track>)change;
                        var widget = ConstructTrackViewAndController(lifetime, addChange.Item, projectId, project, clip, appModel, clipSizes, commands);
                        var thumb = TrackThumbViews.ConstructTrackThumb(lifetime, addChange.Item, clipSizes.StopMotionHeight);

                        // The thumb is inserted only together with the widget, so Tracks and
                        // TrackThumbs get their entries as a pair.
                        if (widget != null)
                        {
                            // The Grid's Tag is the one the removal branch matches in Tracks;
                            // every element in Tracks and TrackThumbs needs an int Tag, or the
                            // cast in the search throws.
                            widget.Tag = addChange.Item.Id;
                            thumb.Tag = addChange.Item.Id;

                            Grid g = new Grid();
                            // The border is added before the widget, so WPF draws it underneath;
                            // it gives each row a one-pixel light grey line along its bottom edge.
                            g.Children.Add(new Border { BorderThickness = new Thickness(0, 0, 0, 1), BorderBrush = new SolidColorBrush(Color.FromRgb(238, 238, 238)), SnapsToDevicePixels = true });
                            g.Children.Add(widget);
                            g.Tag = addChange.Item.Id;

                            // The change's index places the row and thumb at the same position the
                            // track took in the clip's track list.
                            clipView.timelineControl.Tracks.Insert(addChange.Index, g);
                            clipView.timelineControl.TrackThumbs.Insert(addChange.Index, thumb);
                        }
                    }
                    else if (change is ReactiveModel.ItemRemoved<Track>)
                    {
                        var removeChange = (ReactiveModel.ItemRemoved<Track>)change;
                        {
                            // The row and the thumb are searched for separately, so if either one
                            // is not found the other is still removed.
                            var trackWidget = clipView.timelineControl.Tracks.OfType<FrameworkElement>()
                                .FirstOrDefault(x => (int)x.Tag == removeChange.Item.Id);
                            if (trackWidget != null)
                            {
                                clipView.timelineControl.Tracks.Remove(trackWidget);
                            }
                        }

                        {
                            var thumb = clipView.timelineControl.TrackThumbs.OfType<FrameworkElement>()
                                .FirstOrDefault(x => (int)x.Tag == removeChange.Item.Id);
                            if (thumb != null)
                            {
                                clipView.timelineControl.TrackThumbs.Remove(thumb);
                            }
                        }
                    }
                }, lifetime);
        }

        /// <summary>
        /// The first type check that matches decides which view and controller are built; any other
        /// track type throws, and the exception leaves the change callback.
        /// </summary>
        private static FrameworkElement ConstructTrackViewAndController(CancellationToken lifetime, Track track, int projectId, Project project, Clip clip, ApplicationModel appModel, ClipSizes clipSizes, AppCommands commands)
        {
            if (track is StopMotionTrack)
            {
                LazyFrameList view = new LazyFrameList();
                // Stop-motion tracks take their frame width from PixelsPerFrame through their
                // controller and get no delete menu here.
                StopMotionTrackController.Build(lifetime, (StopMotionTrack)track, view, project, clip, appModel, clipSizes, appModel.ScreenState.ViewState);
                return view;
            }
            else if (track is DrawingTrack)
            {
                DrawingTrackParts trackContainer = new DrawingTrackParts();
                trackContainer.Attach(lifetime, appModel, project, clip, (DrawingTrack)track, clipSizes.PixelsPerFrame);
                trackContainer.ContainerGrid.ContextMenu = MakeDeleteTrackMenu(project, clip, track, appModel);

                ((DrawingTrack)track).Length.LatestValue(lifetime, length =>
                    {
                        trackContainer.FrameList.NumFrames = length;
                    });

                // Handles thumbnail invalidation the same way as stop-motion tracks, repainting
                // the drawing track's frame list only for messages about this track.
                appModel.ScreenState.ViewModelMessaging.ThumbInvalidated.Subscribe(x =>
                    {
                        if (x.Item1 != track) return;
                        appModel.MediaRendering.ThumbRenderer.InvalidateTrack(x.Item1);
                        trackContainer.FrameList.InvalidateVisual();
                    }, lifetime);

                return trackContainer.ContainerGrid;
            }
            else if (track is AudioTrack)
            {
                var trackParts = BuildAudioTrack.BuildTrackView(lifetime, appModel, project, clip, (AudioTrack)track, clipSizes.PixelsPerSecond, appModel.ScreenState.ViewState);
                // The second part is disposed when the lifetime is cancelled;
                // CancellationToken.Register runs the callback at once if the token is already
                // cancelled.
                lifetime.Register(trackParts.Item2.Dispose);

                trackParts.Item1.ListBox.ContextMenu = MakeDeleteTrackMenu(project, clip, track, appModel);
                // Audio, titles and video tracks are scaled by PixelsPerSecond rather than
                // PixelsPerFrame.
                AudioTrackController.Build(lifetime, (AudioTrack)track, trackParts.Item1, projectId, project, clip, appModel, clipSizes.PixelsPerSecond);
                return trackParts.Item1.ListBox;
            }
            else if (track is MyTitlesTrack)
            {
                var trackContainer = new TitlesTrackView();
                TitlesTrackViewController.Build(lifetime, (MyTitlesTrack)track, trackContainer, projectId, project, clip, appModel, clipSizes.PixelsPerSecond, appModel.ScreenState.ViewState);
                trackContainer.ContextMenu = MakeDeleteTrackMenu(project, clip, track, appModel);

                return trackContainer;
            }
            else if (track is VideoTrack)
            {
                var trackContainer = new VideoTrackView();
                VideoTrackController.Build(lifetime, (VideoTrack)track, trackContainer, projectId, project, clip, appModel, clipSizes.PixelsPerSecond);
                trackContainer.ContextMenu = MakeDeleteTrackMenu(project, clip, track, appModel);

                return trackContainer;
            }

            throw new ApplicationException("Track type not implemented: " + track.GetType());
        }

        private static ContextMenu MakeDeleteTrackMenu(Project project, Clip clip, Track track, ApplicationModel appModel)
        {
            var menuItem = new MenuItem();
            menuItem.Header = XamlTranslate.TranslationManager.TranslateString("TimelineDeleteTrack");
            // Deleting goes through the project's command buffer rather than editing the clip
            // directly.
            menuItem.Click += (s, e) =>
            {
                TrackCommands.DeleteTrack(project.CommandBuffer, clip, track, appModel);
            };

            return new ContextMenu
            {
                Items = { menuItem }
            };
        }
    }
}
