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
    }
}
