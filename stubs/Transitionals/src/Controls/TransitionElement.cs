/*
 * Stand-in for the Transitionals library's TransitionElement: shows Content (an element, or data
 * shown through its DataTemplate) and, when Content changes and a Transition is set, plays it
 * between the old and the new content.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Transitionals.Controls
{
    public class TransitionElement : FrameworkElement
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(TransitionElement),
            new FrameworkPropertyMetadata(null, (d, e) => ((TransitionElement)d).ContentChanged()));

        public static readonly DependencyProperty TransitionProperty =
            DependencyProperty.Register("Transition", typeof(Transition), typeof(TransitionElement));

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public Transition Transition
        {
            get { return (Transition)GetValue(TransitionProperty); }
            set { SetValue(TransitionProperty, value); }
        }

        private readonly Grid host = new Grid { ClipToBounds = true };
        private ContentPresenter current;

        public TransitionElement()
        {
            AddLogicalChild(host);
            AddVisualChild(host);
        }

        /// <summary>
        /// The new content goes on top. Content still leaving from an earlier switch is dropped at
        /// once, so at most two are shown.
        /// </summary>
        void ContentChanged()
        {
            foreach (var leaving in host.Children.OfType<ContentPresenter>().Where(x => x != current).ToList())
            {
                Remove(leaving);
            }
            var old = current;
            current = new ContentPresenter { Content = Content };
            host.Children.Add(current);
            if (old == null)
            {
                return;
            }
            if (Transition != null && IsLoaded)
            {
                Transition.Begin(old, current, RenderSize, () => Remove(old));
            }
            else
            {
                Remove(old);
            }
        }

        void Remove(ContentPresenter presenter)
        {
            presenter.Content = null;
            host.Children.Remove(presenter);
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return host;
        }

        protected override System.Collections.IEnumerator LogicalChildren
        {
            get { yield return host; }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            host.Measure(availableSize);
            return host.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            host.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }
}
