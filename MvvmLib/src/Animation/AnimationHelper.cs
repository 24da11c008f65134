/*
 * Builds storyboard animations in code.
 */
using System.Windows;
using System.Windows.Media.Animation;

namespace MvvmLib.Animation
{
    public static class AnimationHelper
    {
        /// <summary>
        /// Adds to the storyboard a from-to animation of the target's double property at the given
        /// path (e.g. "Opacity" or "RenderTransform.ScaleX").
        /// </summary>
        public static DoubleAnimation MakeDoubleAnimation(double from, double to, Duration duration,
            DependencyObject target, string propertyPath, Storyboard storyboard)
        {
            var animation = new DoubleAnimation(from, to, duration);
            Storyboard.SetTarget(animation, target);
            Storyboard.SetTargetProperty(animation, new PropertyPath(propertyPath));
            storyboard.Children.Add(animation);
            return animation;
        }
    }
}
