using System;
using System.Linq;

namespace ICanAnimate2.Model
{
    /// <summary>
    /// Times of a project on its timeline, where clips play back to back in list order. Callable
    /// as ProjectFunc.GetTotalDuration(project) or project.GetTotalDuration().
    /// </summary>
    public static class ProjectFunc
    {
        /// <summary>
        /// The sum of the durations of the clips before this one.
        /// </summary>
        public static TimeSpan GetClipStartTime(this Project project, Clip clip)
        {
            return project.Clips.TakeWhile(x => x != clip).Aggregate(TimeSpan.Zero, (sum, x) => sum + x.Duration());
        }

        public static TimeSpan GetTotalDuration(this Project project)
        {
            return project.Clips.Aggregate(TimeSpan.Zero, (sum, x) => sum + x.Duration());
        }

        /// <summary>
        /// The frame shown at a time of the project; null when no clip has any length. Times
        /// before the start show the first frame and times past the end the last one. A clip's
        /// intro transition plays over its first IntroTransitionDuration, from the last frame of
        /// the clip before it, or from black for the first clip.
        /// </summary>
        public static FrameComposition GetFrameComposition(this Project project, TimeSpan offset)
        {
            var clips = project.Clips.Where(x => x.Duration() > TimeSpan.Zero).ToList();
            var start = TimeSpan.Zero;
            for (int i = 0; i < clips.Count; i++)
            {
                var clip = clips[i];
                if (offset < start + clip.Duration() || i == clips.Count - 1)
                {
                    var local = offset < start ? TimeSpan.Zero : offset - start;
                    var frame = new FrameLocation { clip = clip, frameIndex = Math.Min(clip.GetFrameIndex(local), LastFrameIndex(clip)) };
                    if (clip.IntroTransition.Current == TransitionType.None || local >= clip.IntroTransitionDuration)
                    {
                        return new FrameComposition { isInTransition = false, frame1 = frame };
                    }
                    return new FrameComposition
                    {
                        isInTransition = true,
                        frame1 = i == 0 ? null : new FrameLocation { clip = clips[i - 1], frameIndex = LastFrameIndex(clips[i - 1]) },
                        frame2 = frame,
                        transition = clip.IntroTransition.Current,
                        t = local.TotalSeconds / clip.IntroTransitionDuration.TotalSeconds
                    };
                }
                start += clip.Duration();
            }
            return null;
        }

        private static int LastFrameIndex(Clip clip)
        {
            return Math.Max(clip.GetDurationInFrames() - 1, 0);
        }
    }
}
