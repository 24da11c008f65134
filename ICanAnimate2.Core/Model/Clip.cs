using System;
using System.Linq;
using System.Xml.Serialization;
using ICanAnimate2.ReactiveModel;
using System.Windows.Media;

namespace ICanAnimate2.Model
{
    public class Clip
    {
        private Project project;
        private CommandBuffer commandBuffer;

        public Clip(Project parent, CommandBuffer commandBuffer, string clipName)
        {
            project = parent;
            this.commandBuffer = commandBuffer;
            Name = new Value<string>(clipName);
            IntroTransition = new Value<TransitionType>(TransitionType.None);
            FrameMultiplier = new Value<int>(ClipDefaults.DefaultFrameMultiplier);
            IntroTransitionDuration = ClipDefaults.DefaultIntroTransitionDuration;
            BackgroundColor = new Value<Color>(ClipDefaults.DefaultClipBackgroundColor);
            ThumbPosition = new Value<TimeSpan>(TimeSpan.Zero);            
        }

        public int FrameCounter { get; set; }

        public Value<TransitionType> IntroTransition { get; set; }
    
        public TimeSpan IntroTransitionDuration { get; set; }

        public Value<Color> BackgroundColor { get; set; }

        public Value<int> FrameMultiplier { get; set; }

        public Value<string> Name { get; set; }

        public Value<TimeSpan> ThumbPosition { get; set; }

        private ReactiveList<Track> tracks = new ReactiveList<Track>();
        public ReactiveList<Track> Tracks { get { return tracks; } }

        public void Rename(string newName)
        {
            Name.Current = newName;
        }

        public void SetBackgroundColor(Color color)
        {
            var oldColor = BackgroundColor.Current;
            this.commandBuffer.Apply(
                new DelegateCommand(() => { BackgroundColor.Current = color; },
                    () => { BackgroundColor.Current = oldColor; }));
        }

        public void SetIntroTransition(TransitionType transition)
        {
            var oldType = IntroTransition.Current;
            commandBuffer.Apply(new DelegateCommand(
                () => { IntroTransition.Current = transition; },
                () => { IntroTransition.Current = oldType; }
                ));
        }

        public void SetFrameMultiplier(int multiplier)
        {
            FrameMultiplier.Current = multiplier;
        }

        public TimeSpan Duration()
        {
            if (Tracks.Count == 0) return TimeSpan.Zero;
            return Tracks.Select(x => x.GetMinimumDuration(project.Fps.Current, FrameMultiplier.Current)).Max();
        }

        public int GetDurationInFrames()
        {
            return (int)(Duration().TotalSeconds * project.Fps.Current / FrameMultiplier.Current);
        }

        public TimeSpan GetDurationOfStopMotion()
        {
            if (!Tracks.OfType<StopMotionTrack>().Any()) return TimeSpan.Zero;
            return
                Tracks.OfType<StopMotionTrack>()
                    .Select(x => x.GetMinimumDuration(project.Fps.Current, FrameMultiplier.Current))
                    .Max();
        }

        public int GetFrameIndex(TimeSpan offset)
        {
            if (offset.TotalSeconds < 0) return 0;

            if (offset > Duration()) offset = Duration();

            return
                (int)
                    Math.Floor(
                        offset.TotalSeconds * project.Fps.Current / FrameMultiplier.Current);
        }

        public TimeSpan DurationOfFrames(double numFrames)
        {
            return Max(TimeSpan.Zero, TimeSpan.FromSeconds((numFrames * FrameMultiplier.Current) / project.Fps.Current));
        }

        private static TimeSpan Max(TimeSpan a, TimeSpan b)
        {
            return a < b ? b : a;
        }

        public AudioTrack GetEmptyAudioTrack(TimeSpan emptyAfter)
        {
            var audTrack = Tracks.OfType<AudioTrack>().FirstOrDefault(x => x.IsTrackEmptyAfter(emptyAfter));
            if (audTrack == null)
            {
                audTrack = new AudioTrack(Track.AllocId());
                Tracks.Add(audTrack);
            }
            return audTrack;
        }

        public void InsertTrackAboveAudio(Track track)
        {
            if (Tracks.Where(x => x is AudioTrack).Count() == 0)
            {
                Tracks.Add(track);
                return;
            }

            // Insert above audio
            var location = Tracks.IndexOf(Tracks.Where(x => x is AudioTrack).First());
            Tracks.Insert(location, track);
        }
    }
}
