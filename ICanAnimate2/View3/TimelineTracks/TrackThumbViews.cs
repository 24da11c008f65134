/*
 * Builds the timeline thumb for a track. The thumb is a Grid holding a TrackButton, sized by track
 * type, with a hidden translucent black Rectangle stacked over it. The button's content is a
 * type-specific icon. A stop motion track's button follows the height stream until the lifetime is
 * cancelled. Drawing and video track buttons are 50 high, and every other type gets 25. A track
 * type with no icon makes the icon lookup throw ArgumentException, after the height has already
 * been set up.
 */
using System;
using System.Threading;
using ICanAnimate2.Model;
using System.Windows;
using TimelineLib;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Reactive;
using System.Reactive.Linq;


namespace ICanAnimate2.View3.TimelineTracks
{
    public static class TrackThumbViews
    {
        public static FrameworkElement ConstructTrackThumb(CancellationToken lifetime, Track track, IObservable<double> smHeightStream)
        {
            var panel = new Grid();
            var button = new TrackButton();
            if (track is StopMotionTrack)
            {
                // This Rx Subscribe overload takes the token and disposes the subscription when
                // lifetime is cancelled, so the button stops tracking heights then.
                smHeightStream
                    .Subscribe(value => button.Height = value, lifetime);
            }
            else if (track is DrawingTrack || track is VideoTrack)
            {
                button.Height = 50;
            }
            else
            {
                button.Height = 25;
            }
            panel.Children.Add(button);

            var overlay = new Rectangle();
            // The rectangle is added after the button, so it sits in the same grid cell and draws
            // on top of it.
            panel.Children.Add(overlay);

            button.Content = GetTrackThumbImage(lifetime, track);

            overlay.Visibility = System.Windows.Visibility.Hidden;
            // An alpha of 64 out of 255 gives black at about a quarter opacity.
            overlay.Fill = new SolidColorBrush(Color.FromArgb(64, 0, 0, 0));

            return panel;
        }

        private static Image GetTrackThumbImage(CancellationToken lifetime, Track track)
        {
            Image image = new Image();
            image.Stretch = Stretch.Uniform;

            if (track is StopMotionTrack)
            {
                image.Width = 20;
                image.Height = 20;
                image.Source = new BitmapImage(new Uri("/ICanAnimate2;component/View/Images/track_stopmotion.png", UriKind.Relative));
            }
            else if (track is DrawingTrack)
            {
                image.Width = 20;
                image.Height = 20;
                image.Source = new BitmapImage(new Uri("/ICanAnimate2;component/View/Images/track_drawing.png", UriKind.Relative));
            }
            else if (track is VideoTrack)
            {
                image.Width = 20;
                image.Height = 20;
                image.Source = new BitmapImage(new Uri("/ICanAnimate2;component/View/Images/track_video.png", UriKind.Relative));
            }
            else if (track is AudioTrack)
            {
                image.Width = 16;
                image.Height = 16;
                image.Source = new BitmapImage(new Uri("/ICanAnimate2;component/View/Images/track_audio.png", UriKind.Relative));
            }
            else if (track is MyTitlesTrack)
            {
                image.Width = 16;
                image.Height = 16;
                image.Source = new BitmapImage(new Uri("/ICanAnimate2;component/View/Images/track_titles.png", UriKind.Relative));
            }
            else
            {
                // Track types other than the five handled above end up here, which makes the whole
                // thumb construction fail.
                throw new ArgumentException("Track type not supported: " + track.GetType());
            }

            return image;
        }
    }
}
