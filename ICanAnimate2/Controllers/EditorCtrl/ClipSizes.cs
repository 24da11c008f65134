/*
 * Turns the clip's track layout, the project frame rate and the timeline zoom into size values
 * that other controllers subscribe to. Track changes, FPS changes and zoom changes all call one
 * refresh. The refresh recomputes every value from current state and pushes it through its
 * subject. Until a refresh runs, subscribers get the seed values.
 */
using System;
using System.Linq;
using System.Threading;
using ICanAnimate2.Model;
using ICanAnimate2.View;
using ICanAnimate2.ReactiveModel;
using System.Reactive.Linq;
using System.Reactive.Subjects;


namespace ICanAnimate2.Controllers.EditorCtrl
{
    public class ClipSizes
    {
        public IObservable<double> StopMotionHeight { get { return smHeightStream; } }
        public IObservable<double> PixelsPerFrame { get { return pixelsPerFrameStream; } }
        public IObservable<double> PixelsPerSecond { get { return pixelsPerSecondStream; } }
        public IObservable<double> EffectiveFps { get { return effectiveFpsStream; } }

        /// <summary>
        /// The seeds are a height of 50, 0 pixels per frame and per second, and 12 fps. A late
        /// subscriber gets the latest pushed value.
        /// </summary>
        private BehaviorSubject<double> smHeightStream = new BehaviorSubject<double>(50.0);
        private BehaviorSubject<double> pixelsPerFrameStream = new BehaviorSubject<double>(0);
        private BehaviorSubject<double> pixelsPerSecondStream = new BehaviorSubject<double>(0);
        private BehaviorSubject<double> effectiveFpsStream = new BehaviorSubject<double>(12.0);
        
        public ClipSizes(CancellationToken lifetime, Project project, Clip clip, Value<double> timelineZoom)
        {
            // The zoom is read when the refresh runs, so each trigger uses the zoom as it is then.
            Action doRefresh = () => RefreshAll(clip, project, timelineZoom.Current);
            clip.Tracks.FutureChanges().Subscribe(_ => doRefresh(), lifetime);

            // watch for changes to project FPS
            project.Fps.Subscribe(_ => doRefresh(), lifetime);
            // watch for changes to the timeline zoom
            timelineZoom.Listen(lifetime, doRefresh);
        }

        private void RefreshAll(Clip clip, Project project, double timelineZoom)
        {
            const double multiplier = 67;


            var timelineHeightMultiplier = GetSMScale(clip);

            // With two non-audio tracks the scale is 2, so at zoom 1.0 this gives 2 × 1 × 67 = 134
            // pixels per frame. At 12 project fps and a frame multiplier of 1, the 12 effective
            // fps make 1608 pixels per second.
            var realPixelsPerFrame = timelineHeightMultiplier * timelineZoom * multiplier; // FRAMEHEIGHT
            var effectiveFps = project.Fps.Current / clip.FrameMultiplier.Current;
            var pixelsPerSecond = realPixelsPerFrame * effectiveFps;

            smHeightStream.OnNext(timelineHeightMultiplier * 50);//50 height is normal
            pixelsPerFrameStream.OnNext(realPixelsPerFrame);
            pixelsPerSecondStream.OnNext(pixelsPerSecond);
            effectiveFpsStream.OnNext(effectiveFps);
        }

        //if more than one track, split stop motion into 2
        private static double GetSMScale(Clip clip)
        {
            // One non-audio plus one audio track keeps the scale at 1.0. Two or more tracks of the
            // same kind double it.
            return ((clip.Tracks.Where(x => (x is AudioTrack == false)).Count() > 1) ||
                (clip.Tracks.Where(x => x is AudioTrack).Count() > 1))
            ? 2.0 : 1.0;
        }
    }
}
