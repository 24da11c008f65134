/*
 * Stand-in for the Transitionals library: the transitions a TransitionElement plays when its
 * Content changes, done with plain WPF animations.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Transitionals
{
    public abstract class Transition
    {
        protected Transition()
        {
            Duration = new Duration(TimeSpan.FromSeconds(0.3));
        }

        public Duration Duration { get; set; }

        /// <summary>
        /// Animates oldContent out and newContent in over an area of the given size; calls
        /// completed when oldContent may be removed.
        /// </summary>
        protected internal abstract void Begin(ContentPresenter oldContent, ContentPresenter newContent, Size area, Action completed);

        protected DoubleAnimation Animate(double from, double to, Action completed)
        {
            var animation = new DoubleAnimation(from, to, Duration);
            if (completed != null)
            {
                animation.Completed += (sender, args) => completed();
            }
            return animation;
        }
    }

    /// <summary>
    /// The new content fades in over the old, which fades out.
    /// </summary>
    public class CrossfadeTransition : Transition
    {
        protected internal override void Begin(ContentPresenter oldContent, ContentPresenter newContent, Size area, Action completed)
        {
            newContent.BeginAnimation(UIElement.OpacityProperty, Animate(0, 1, null));
            oldContent.BeginAnimation(UIElement.OpacityProperty, Animate(1, 0, completed));
        }
    }

    /// <summary>
    /// The new content slides in from StartPoint, given in widths and heights of the area ((1, 0):
    /// from the right), while the old content slides out the opposite way.
    /// </summary>
    public class SlideTransition : Transition
    {
        public Point StartPoint { get; set; }

        protected internal override void Begin(ContentPresenter oldContent, ContentPresenter newContent, Size area, Action completed)
        {
            var newShift = new TranslateTransform();
            var oldShift = new TranslateTransform();
            newContent.RenderTransform = newShift;
            oldContent.RenderTransform = oldShift;
            double dx = StartPoint.X * area.Width;
            double dy = StartPoint.Y * area.Height;
            newShift.BeginAnimation(TranslateTransform.XProperty, Animate(dx, 0, null));
            newShift.BeginAnimation(TranslateTransform.YProperty, Animate(dy, 0, null));
            oldShift.BeginAnimation(TranslateTransform.XProperty, Animate(0, -dx, null));
            oldShift.BeginAnimation(TranslateTransform.YProperty, Animate(0, -dy, completed));
        }
    }
}
