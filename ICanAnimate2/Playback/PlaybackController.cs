/*
 * Wires a clip view's playback: the play toggle plays from the thumb position to the clip end, and
 * the review button plays the last six frames. Each start stops playback elsewhere, cancels the
 * previous session through a shared CancellationTokenSource and starts a new one. A new session
 * pairs a PlaybackSession, which renders frames into the playback view, with a timed audio player;
 * both are bound to the new source's token. A finished session hides the view, unchecks play and
 * places the thumb where it was told to.
 */
using ICanAnimate2.Controllers.EditorCtrl;
using ICanAnimate2.Model;
using ICanAnimate2.View;
using System;
using System.Threading;
using System.Windows;

namespace ICanAnimate2.Playback
{
    public static class PlaybackController
    {
        public static void Build(CancellationToken lifetime, ClipView view, Project project, Clip clip, ApplicationModel appModel)
        {
            TimeSpan startingThumbPosition = TimeSpan.Zero;
            // Replaced on every start and stop; cancelling the current source ends the running
            // frame session and its audio together.
            var playbackLifetimeSrc = new CancellationTokenSource();

            var playbackViewController = new PlaybackViewController(lifetime, view);

            project.AspectRatio.Listen(lifetime, () =>
            {
                var aspectSize = project.AspectRatio.Current.AsSize();
                playbackViewController.UpdateAspectRatio(aspectSize);
            });

            var playToggleSubscription =
            view.PlayChecked.OnUserChange(() =>
            {
                if (view.playButton.IsChecked == true)
                {
                    view.playbackView.Visibility = Visibility.Visible;

                    // Stop playback from other clips/channels
                    appModel.ScreenState.ViewModelMessaging.StopAllPlayback();

                    var currentThumb = clip.ThumbPosition.Current;
                    var frameDuration = clip.DurationOfFrames(1);
                    startingThumbPosition = currentThumb;
                    var startTicks = currentThumb.Ticks;
                    // Plays from the thumb to the clip end. If the thumb sits at or past the end,
                    // the duration is 0, so the session ends as soon as it first ticks.
                    var durationTicks = Math.Max(0, clip.Duration().Ticks - startTicks);

                    // The old source is cancelled before it is replaced, so the earlier session
                    // stops before the new one starts. Registering on the outer lifetime stops
                    // this session when the view's lifetime ends.
                    playbackLifetimeSrc.Cancel();
                    playbackLifetimeSrc = new CancellationTokenSource();
                    lifetime.Register(playbackLifetimeSrc.Cancel);
                    
                    StartPlaybackSession(view, clip, project, playbackViewController, appModel, playbackLifetimeSrc.Token,
                        startTicks, durationTicks, frameDuration.Ticks, startingThumbPosition);

                    PlayAudio(playbackLifetimeSrc.Token, project, clip, startTicks, durationTicks);

                    appModel.LiveFeedModel.SetIsPlaying(true);
                }
                else
                {
                    view.playbackView.Visibility = Visibility.Hidden;

                    // Cancelling ends the current session's token, and a fresh source is ready for
                    // the next start.
                    playbackLifetimeSrc.Cancel();
                    playbackLifetimeSrc = new CancellationTokenSource();

                    appModel.LiveFeedModel.SetIsPlaying(false);
                }
            });
            lifetime.Register(() => playToggleSubscription.Dispose());

            EventObserver.Listen<RoutedEventHandler, RoutedEventArgs>(lifetime,
                adder: h => view.reviewButton.Click += h,
                remover: h => view.reviewButton.Click -= h,
                handler: args =>
                {
                    view.playbackView.Visibility = Visibility.Visible;
                    view.PlayChecked.Set(true);

                    // Stop playback from other clips/channels
                    appModel.ScreenState.ViewModelMessaging.StopAllPlayback();

                    // rewind six frames
                    var durationSpan = clip.Duration();
                    var frameDurationSpan = clip.DurationOfFrames(1);

                    // Example: if a 2 s clip has 20,000,000 ticks and a frame lasts 833,333 ticks,
                    // playback starts at 15,000,002 and lasts 4,999,998. A clip shorter than six
                    // frames clamps to 0 and plays in full.
                    var rewindTicks = Math.Max(0, durationSpan.Ticks - frameDurationSpan.Ticks * 6);
                    var durationTicks = durationSpan.Ticks - rewindTicks;

                    // Review ends with the thumb at the clip end rather than where it started.
                    startingThumbPosition = durationSpan;

                    playbackLifetimeSrc.Cancel();
                    playbackLifetimeSrc = new CancellationTokenSource();
                    lifetime.Register(playbackLifetimeSrc.Cancel);
                    
                    StartPlaybackSession(view, clip, project, playbackViewController, appModel, playbackLifetimeSrc.Token,
                        rewindTicks, durationTicks, frameDurationSpan.Ticks, startingThumbPosition);

                    PlayAudio(playbackLifetimeSrc.Token, project, clip, rewindTicks, durationTicks);

                    appModel.LiveFeedModel.SetIsPlaying(true);
                });
        }

        private static void StartPlaybackSession(ClipView clipView, Clip clip, Project project, PlaybackViewController playbackViewController, ApplicationModel appModel, CancellationToken playbackLifetime, long startTicks, long durationTicks, long frameLengthTicks, TimeSpan endingThumbPosition)
        {
            playbackViewController.Clear();

            // will self destruct when the timeline has reached its end
            new PlaybackSession(playbackLifetime, durationTicks, frameLengthTicks,
                onFrameRender: offset =>
                {
                    // offset is the elapsed session time, so adding the start maps it onto the
                    // clip's own timeline before the frame is chosen.
                    var clipTicks = startTicks + offset;
                    var bitmap = playbackViewController.BeginRender();
                    var frameIndex = clip.GetFrameIndex(TimeSpan.FromTicks(clipTicks));
                    appModel.MediaRendering.RenderController.RenderClipFrame(bitmap, project, clip, frameIndex, false);
                    playbackViewController.EndRender();

                    // Moves the thumb to the played time as each frame is rendered.
                    clip.ThumbPosition.Current = TimeSpan.FromTicks(clipTicks);
                },
                onEnd: () =>
                {
                    clipView.playbackView.Visibility = Visibility.Hidden;
                    clipView.PlayChecked.Set(false);

                    // For play this puts the thumb back where playback began; for review it is the
                    // clip end.
                    clip.ThumbPosition.Current = endingThumbPosition;

                    appModel.LiveFeedModel.SetIsPlaying(false);
                });
        }

        private static void PlayAudio(CancellationToken playbackLifetime, Project project, Clip clip, long startTicks, long durationTicks)
        {
            // play audio
            SimpleTimers.For(playbackLifetime, TimeSpan.FromTicks(durationTicks),
                onFrame: innerLifetime =>
                {
                    // Audio starts at the same clip position as the frames, and the player is
                    // disposed when the inner lifetime given by SimpleTimers.For is cancelled.
                    var pb = AudioPlayback.PlayClipAudio(clip, TimeSpan.FromTicks(startTicks), project);
                    innerLifetime.Register(() => pb.Dispose());
                });
        }
    }

}
