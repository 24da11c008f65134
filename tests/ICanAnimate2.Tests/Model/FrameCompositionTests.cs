using System;
using System.Runtime.CompilerServices;
using ICanAnimate2.Model;
using Xunit;

namespace ICanAnimate2.Tests.Model
{
    /// <summary>
    /// Which frames the renderers draw at a time of the project. Clips and frames hold WPF
    /// colours, so this runs only where PresentationCore loads.
    /// </summary>
    public class FrameCompositionTests
    {
        static bool WpfLoads()
        {
            return Type.GetType("System.Windows.Media.Color, PresentationCore, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35") != null;
        }

        [SkippableFact]
        public void ClipsPlayBackToBackAndAnIntroTransitionMixesInTheClipBefore()
        {
            Skip.IfNot(WpfLoads(), "PresentationCore is not available");
            Compose(new Project("unused", 1));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void Compose(Project project)
        {
            Assert.Null(project.GetFrameComposition(TimeSpan.Zero));

            // 8 frames per second with each frame shown twice: 4 frames last one second.
            project.Fps.Current = 8;
            var first = AddClip(project);
            var second = AddClip(project);
            second.IntroTransition.Current = TransitionType.Crossfade;
            second.IntroTransitionDuration = TimeSpan.FromSeconds(0.5);

            var plain = project.GetFrameComposition(TimeSpan.FromSeconds(0.5));
            Assert.False(plain.isInTransition);
            Assert.Same(first, plain.frame1.clip);
            Assert.Equal(2, plain.frame1.frameIndex);

            var mixed = project.GetFrameComposition(TimeSpan.FromSeconds(1.25));
            Assert.True(mixed.isInTransition);
            Assert.Equal(TransitionType.Crossfade, mixed.transition);
            Assert.Same(first, mixed.frame1.clip);
            Assert.Equal(3, mixed.frame1.frameIndex);
            Assert.Same(second, mixed.frame2.clip);
            Assert.Equal(1, mixed.frame2.frameIndex);
            Assert.Equal(0.5, mixed.t, 9);

            var end = project.GetFrameComposition(TimeSpan.FromSeconds(5));
            Assert.Same(second, end.frame1.clip);
            Assert.Equal(3, end.frame1.frameIndex);
        }

        static Clip AddClip(Project project)
        {
            var clip = project.AddEmptyClip("clip");
            var track = new StopMotionTrack(Track.AllocId());
            for (int i = 0; i < 4; i++)
                track.Frames.Add(new Frame("raw.jpg", "preview.jpg", "thumb.jpg", Frame.AllocId()));
            clip.Tracks.Add(track);
            return clip;
        }
    }
}
